/*
 * Keeps each networked player's position, rotation, upper-body rotation and firing flag in step
 * between the owning client and its remote copies, and handles the remote calls that set the map,
 * chat, XP, name tags and skins. The owner writes these values to the Photon stream. Remote copies
 * read them into the real* fields, snap to them on the first packet, then ease toward them every
 * frame in Update. Start finds the body transform before it calls updateTeam once. Name tags
 * depend on GameManager.gameShell and on the team GameManager reports for the owner.
 */
using UnityEngine;

public class NetworkPlayer : Photon.MonoBehaviour {

	private Vector3 realPosition = Vector3.zero;
	private Quaternion realRotation = Quaternion.identity;
	private Quaternion bodyRotation = Quaternion.identity;

	private bool realWalking = false;

	private Transform body;
	private Animator legAnim;

	public string skinData = string.Empty;

	private WeaponControl weaponControl;
	private bool realIsFiring;

	float realWalk = 0;

	private int realTexture = 0;

	private bool gotFirstUpdate = false;

	public int cases;

	public static string[] censoredWords = {"fuck", "shit", "bitch", "cunt", "dick", "cock", "nigger", "motherfucker", "fucker", "fucking", "ass", "asshole", "penis", "vagina", "tits", "nigga", "porn", "sex", "hoe", "condom", "pussy"};

	// Use this for initialization
	void Start () {
		// The body is reached by a fixed path: child "Body", then the first child four levels
		// down, so a changed model hierarchy breaks it. Its starting rotation seeds bodyRotation,
		// so a remote copy does not turn before any data arrives.
		body = this.transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0);
		bodyRotation = body.rotation;
		legAnim = this.GetComponent<Animator>();

		weaponControl = this.GetComponent<WeaponControl>();


		// Only the owning client resets the shared GameManager.cases counter; remote copies of
		// other players leave it alone.
		if (photonView.isMine) {
			GameManager.cases = 0;
		}


		updateTeam();
	}


		
	// Update is called once per frame
	void Update () {

		if (!photonView.isMine) {
			// Each frame a remote copy closes a fraction Time.deltaTime*5 of the remaining gap,
			// about 8% at 60 fps, so it glides toward the received values instead of jumping.
			this.transform.position = Vector3.Lerp(this.transform.position, realPosition, Time.deltaTime * 5);
			this.transform.rotation = Quaternion.Lerp(this.transform.rotation, realRotation, Time.deltaTime * 5);
			body.rotation = Quaternion.Lerp(body.rotation, bodyRotation, Time.deltaTime * 5);

			// Walking is not sent; it is inferred when the copy is more than 0.1 units from the
			// last received position.
			realWalking = Vector3.Distance(this.transform.position, realPosition) > 0.1f;


			legAnim.SetBool("walking", realWalking);

			weaponControl.isFiring = realIsFiring;


	
		} else {
			// The owner finds the body again if it is missing, because writing sends body.rotation
			// only when it exists.
			if (body == null)
				body = this.transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0);
		}

	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		// Writing and reading must keep the same order: position, rotation, body rotation, firing
		// flag. If the body is missing, identity is sent so the reader still gets four values.
		if (stream.isWriting) {
			stream.SendNext(this.transform.position);
			stream.SendNext(this.transform.rotation);
			if (body != null)
				stream.SendNext(body.rotation);
			else 
				stream.SendNext(Quaternion.identity);

			stream.SendNext(weaponControl.isFiring);
		} else {
			realPosition = (Vector3)stream.ReceiveNext();
			realRotation = (Quaternion)stream.ReceiveNext();
			bodyRotation = (Quaternion)stream.ReceiveNext();

			realIsFiring = (bool)stream.ReceiveNext();
			// The first packet is applied directly, so a newly seen player does not glide in from
			// the origin that realPosition starts at.
			if (!gotFirstUpdate) {
				this.transform.position = this.realPosition;
				this.transform.rotation = this.realRotation;

				if (body != null)
					body.rotation = bodyRotation;

				gotFirstUpdate = true;
			}
		}
	}


	[PunRPC]
	public void setTimeRemaining(float time) {}



	[PunRPC]
	public void setMap(string map, string name) {
		// Only the client whose player name equals name acts. It activates every map whose name
		// matches, and it sets nextMap and readyToSpawn even when none matched.
		if (PhotonNetwork.playerName.Equals(name)) {
			foreach (GameObject m in GameManager.instance.maps) {
				if (m.name.Equals(map)) {
					GameManager.instance.currentMap = m;
					m.SetActive(true);
				}
			}
			GameManager.instance.nextMap = map;
			GameManager.readyToSpawn = true;
		}

	}


	[PunRPC]
	public void sendMessage(string message) {
		// Every listed word is replaced, ignoring case, by four asterisks, even inside longer
		// words: "Class" becomes "Cl****". The result is added to this client's chat.
		for (int i = 0; i < censoredWords.Length; i++) {
			message = message.Replace(censoredWords[i], "****", System.StringComparison.OrdinalIgnoreCase);
		}
		ChatManager.addMessage(message);
	}


	[PunRPC]
	public void addXP(int amount) {
		GameManager.gameShell.addXp(amount);
		// Rebuilds the kills text from the local "kills" property and pointsToWin, for example 3
		// kills with 20 to win gives the phrase followed by ": 3/20".
		Util.getText("KillsText").text = Localization.getPhrase("game.kills") + ": " + Scoreboard.getLocalKills() + "/" + GameManager.gameShell.pointsToWin;

	}

	[PunRPC]
	public void setRoomName(string name) {
		GameManager.instance.roomName = name;
	}

	[PunRPC]
	public void setTeam(int team) {

	}


	[PunRPC]
	public void updateTeam() {
		// Team -1 leaves everything unchanged. Otherwise the tag is cleared, then filled only in
		// free-for-all (white) or for a teammate in team mode (green); enemies keep an empty tag.
		int team = GameManager.getPlayerTeam(photonView.owner.name);

		if (team != -1) {
			this.GetComponent<Health>().team = team;

			this.transform.FindChild("Nametag").GetComponent<TextMesh>().text = string.Empty;
			
			if (GameManager.gameShell != null) {
				
				if (GameManager.gameShell.isTeamMode()) {
					if (GameManager.gameShell.playerTeam == team) {
						this.transform.FindChild("Nametag").GetComponent<TextMesh>().text = photonView.owner.name;
						this.transform.FindChild("Nametag").GetComponent<TextMesh>().color = Util.rgbToColor(62f, 255f, 0f);						
					}


					
					
				} else {
					this.transform.FindChild("Nametag").GetComponent<TextMesh>().text = photonView.owner.name;
					this.transform.FindChild("Nametag").GetComponent<TextMesh>().color = Color.white;
				}
			}
		}

	}

	[PunRPC]
	public void setNameTag(string name, int team) {


		PhotonPlayer playerObj = photonView.owner;
		object teamO;
		
		// A "team" value in this view owner's custom properties overrides the team argument, while
		// the player changed is the one found by name.
		if (playerObj.customProperties.TryGetValue("team", out teamO)) {
			team = (int)teamO;
		}
		
		Transform player = GameManager.getPlayerTransformByName(name);
		if (player == null)
			return;
		player.GetComponent<Health>().team = team;
		
		if (GameManager.gameShell == null) {
			player.FindChild("Nametag").GetComponent<TextMesh>().text = string.Empty;
			return;
		}


		// In team mode only teammates get a visible name.
		if (GameManager.gameShell.isTeamMode() && team != GameManager.gameShell.playerTeam) {
			player.FindChild("Nametag").GetComponent<TextMesh>().text = string.Empty;
			return;
		}
		
		if (player != null) {
			player.FindChild("Nametag").GetComponent<TextMesh>().text = name;
			if (GameManager.gameShell.isTeamMode())
				player.FindChild("Nametag").GetComponent<TextMesh>().color = Util.rgbToColor(62f, 255f, 0f);
			else 
				player.FindChild("Nametag").GetComponent<TextMesh>().color = Color.white;
		}

	}

	[PunRPC]
	public void setCustomSkin(string data) {
		// The same skin is sent again on each join; the texture made for it is kept.
		if (data.Equals(skinData)) return;

		// The data is base64 image bytes. LoadImage resizes the texture to the image, so 64x32 is
		// only the starting size. Point filtering keeps pixels sharp.
		byte[] bytes = System.Convert.FromBase64String(data);
		
		Texture2D texture = new Texture2D(64, 32);
		texture.LoadImage(bytes);
		texture.filterMode = FilterMode.Point;
		texture.Apply();
		this.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>().material.mainTexture = texture;
		skinData = data;
	}

	[PunRPC]
	public void setSkin(string skin) {
		// Loads the Resources texture named skin plus "Skin", so "Zombie" loads "ZombieSkin", onto
		// the same renderer as custom skins.
		this.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load<Texture>(skin + "Skin");
	}

	[PunRPC]
	public void checkTime() {
		if (photonView.isMine)
			GameManager.gameShell.setTime();
	}

}
