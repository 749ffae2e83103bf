/*
 * Builds the scoreboard UI from Photon players' custom properties. refresh sorts team 1 and team 2
 * players separately by kills and replaces the old panels with one team panel each, holding one
 * slot per player. Players with no "team" value, or a value other than 1 or 2, are left out. The
 * other static methods scan PhotonNetwork.playerList for the most kills, the most deaths or the
 * highest kills-to-deaths ratio. They return the leader's name either wrapped in a team color tag
 * or plain.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class Scoreboard : MonoBehaviour {

	/// <summary>
	/// Sorts players by "kills", highest first: 5 against 3 returns -1, so the 5 goes first. A null
	/// player, or one without kills, compares equal to anyone, so its place is whatever the sort
	/// leaves.
	/// </summary>
	public class ScoreSorter : System.Collections.IComparer {
		int System.Collections.IComparer.Compare( System.Object a, System.Object b ) {
			PhotonPlayer player1 = (PhotonPlayer)a;
			PhotonPlayer player2 = (PhotonPlayer) b;
			
			if (player1 == null)
				return 0;
			if (player2 == null)
				return 0;
			
			
			object kp1=-1;
			object kp2=-1;
			
			if (!player1.customProperties.TryGetValue("kills", out kp1))
				return 0;
			if (!player2.customProperties.TryGetValue("kills", out kp2))
				return 0;
			
			if ((int)kp1 < (int)kp2) {
				return 1;
			} else if ((int)kp1 > (int)kp2) {
				return -1;
			} else {
				return 0;
			}
			
		}
	}


	private static int MAX_PLAYERS = 8;
	void Start () {
			
	}
	
	// Update is called once per frame
	void Update () {
		
	}



	public static void refresh() {
		
		List<PhotonPlayer> teamA = new List<PhotonPlayer>();
		List<PhotonPlayer> teamB = new List<PhotonPlayer>();

		int amountA = 0;
		int amountB = 0;

		// Team value 1 goes to teamA and 2 to teamB.
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer temp = PhotonNetwork.playerList[i];

			object obj = 0;
			if (temp.customProperties.TryGetValue("team", out obj)){
				if ((int)obj == 2) {
					teamB.Add(temp);
					amountB ++;
					continue;
				} else if ((int)obj == 1){
					teamA.Add(temp);
					amountA ++;
					continue;
				}
			}
		}

		PhotonPlayer[] playersA = teamA.ToArray();
		PhotonPlayer[] playersB = teamB.ToArray();
		
		System.Array.Sort(playersA, new ScoreSorter());
		System.Array.Sort(playersB, new ScoreSorter());

		// Unity's Destroy takes effect at the end of the frame, so the old panels still count as
		// children for the rest of this call.
		clearScoreboard();

		GameObject content = GameObject.Find("ScoreboardContent");





		if (amountA > 0) {
			GameObject teamPanelA = GameObject.Instantiate(Resources.Load<GameObject>("ScoreboardTeam"));
			teamPanelA.transform.SetParent(content.transform);
			teamPanelA.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			teamPanelA.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

			
			// The title is the first team name plus a space. Its first child later shows the slot
			// count.
			teamPanelA.transform.GetChild(0).GetComponent<Text>().text = GameManager.gameShell.teamNames()[0] + " ";
								
			int t = 0;
			for (int i = 0;  i < playersA.Length;  i++) {
				if (playersA[i] == null) {continue;}

				GameObject slot = GameObject.Instantiate(Resources.Load<GameObject>("ScoreboardSlot"));
				
				slot.transform.SetParent(teamPanelA.transform);
				
				RectTransform rt = slot.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2(Mathf.Abs(teamPanelA.GetComponent<RectTransform>().sizeDelta.x), slot.GetComponent<RectTransform>().sizeDelta.y);
				// Slot y is -52 - 27*i, so i=0 gives -52 and i=2 gives -106. It uses i, not t, so
				// a skipped null leaves a gap.
				slot.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -27 + i * -27 + -20 -5);
				slot.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

				// While the local player is on team 2, team 1 slots are tinted red.
				if (GameManager.gameShell.playerTeam == 2) {
					slot.GetComponent<Image>().color = Util.rgbToColor(189f, 50f, 50f, 109f);
				}


				PhotonPlayer player = playersA[i];


				//kills
				object kills = -1;
				object deaths = -1;
				object level = -1;
				object prestige = -1;
				object uidObj = -1;

				// When a key is missing, TryGetValue sets the out value to null, so the -1
				// defaults never survive and ?? supplies the fallback. Kills and deaths must be
				// ints; level, prestige and uid must be strings.
				player.customProperties.TryGetValue("kills", out kills);
				player.customProperties.TryGetValue("deaths", out deaths);
				player.customProperties.TryGetValue("level", out level);
				player.customProperties.TryGetValue("prestige", out prestige);
				player.customProperties.TryGetValue("uid", out uidObj);

				slot.transform.FindChild("PlayerName").GetComponent<Text>().text = player.name;
				slot.transform.FindChild("Kills").GetComponent<Text>().text = "" + (int)(kills ?? 0);
				slot.transform.FindChild("Deaths").GetComponent<Text>().text = "" + (int)(deaths ?? 0);

				slot.transform.FindChild("RankImage").GetComponent<Image>().sprite = Ranking.getRankIcon((string)prestige ?? "0", (string)level ?? "1");
				slot.transform.FindChild("RankImage").GetChild(0).GetComponent<Text>().text = "" + (string)level;


				// A uid of -1 means none. The add-friend button, child 5, shows for other players
				// who are not yet friends. Clicking it hides the button and opens the add-friend
				// dialog. slot, player and uid are declared inside the loop, so each click handler
				// keeps its own.
				int uid = int.Parse((string)uidObj ?? "-1");
				if (uid != -1 && !player.name.Equals(PhotonNetwork.player.name) && !SocialControl.instance.hasFriend(uid)) {
					slot.transform.GetChild(5).gameObject.SetActive(true);
					slot.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(
						() => { slot.transform.GetChild(5).gameObject.SetActive(false); GameObject.FindObjectOfType<GameMenu>().openAddFriend(player.name, uid); }
					);
				}










				teamPanelA.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

				t ++;
			}
			// Panel height is 30 plus 31 per shown slot, so 4 players give 154. The count is shown
			// in parentheses.
			teamPanelA.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 30 + t * 31);
			teamPanelA.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "(" + t + ")";

		}





		if (amountB > 0) {
			GameObject teamPanelB = GameObject.Instantiate(Resources.Load<GameObject>("ScoreboardTeam"));
			teamPanelB.transform.SetParent(content.transform);
			
			
			// SetParent appends, so teamPanelA is the second-to-last child. B sits 20 below A's
			// height: with 3 A players, A is 123 tall and B sits at y -143.
			if (amountA > 0)
				teamPanelB.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,  -content.transform.GetChild(content.transform.childCount - 2).GetComponent<RectTransform>().sizeDelta.y-20);
			else 
				teamPanelB.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			
			teamPanelB.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			
			teamPanelB.transform.GetChild(0).GetComponent<Text>().text = GameManager.gameShell.teamNames()[1] + " ";
			
			int t = 0;
			for (int i = 0;  i < playersB.Length;  i++) {
				if (playersB[i] == null) {continue;}

				
				GameObject slot = GameObject.Instantiate(Resources.Load<GameObject>("ScoreboardSlot"));
				
				slot.transform.SetParent(teamPanelB.transform);
				
				
				slot.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(teamPanelB.GetComponent<RectTransform>().sizeDelta.x), slot.GetComponent<RectTransform>().sizeDelta.y);
				slot.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -27 + i * -27 + -20 -5);
				slot.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
				// While the local player is on team 1, team 2 slots are tinted red.
				if (GameManager.gameShell.playerTeam == 1) {
					print(playersB[i].name + " is on team 2");
					slot.GetComponent<Image>().color = Util.rgbToColor(189f, 50f, 50f, 109f);
				}

				PhotonPlayer player = playersB[i];


				//kills
				object kills = -1;
				object deaths = -1;
				object level = -1;
				object prestige = -1;
				object uidObj = -1;
				
				player.customProperties.TryGetValue("kills", out kills);
				player.customProperties.TryGetValue("deaths", out deaths);
				player.customProperties.TryGetValue("level", out level);
				player.customProperties.TryGetValue("prestige", out prestige);
				player.customProperties.TryGetValue("uid", out uidObj);
				
				slot.transform.FindChild("PlayerName").GetComponent<Text>().text = player.name;
				slot.transform.FindChild("Kills").GetComponent<Text>().text = "" + (int)(kills ?? 0);
				slot.transform.FindChild("Deaths").GetComponent<Text>().text = "" + (int)(deaths ?? 0);

				slot.transform.FindChild("RankImage").GetComponent<Image>().sprite = Ranking.getRankIcon((string)prestige ?? "0", (string)level ?? "1");
				slot.transform.FindChild("RankImage").GetChild(0).GetComponent<Text>().text = "" + (string)level;

				int uid = int.Parse((string)uidObj ?? "-1");
				if (uid != -1 && !player.name.Equals(PhotonNetwork.player.name) && !SocialControl.instance.hasFriend(uid)) {
					slot.transform.GetChild(5).gameObject.SetActive(true);
					slot.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(
						() => { slot.transform.GetChild(5).gameObject.SetActive(false); GameObject.FindObjectOfType<GameMenu>().openAddFriend(player.name, uid); }
						);
				}




				t ++;
			}
			teamPanelB.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 30 + t * 31);
			teamPanelB.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "(" + t + ")";
			
		}

	}
	
	/// <summary>
	/// Returns 0 when the local player has no "kills" value.
	/// </summary>
	public static int getLocalKills() {
		PhotonPlayer player = PhotonNetwork.player; //Grab local player
		object kp = -1;
		
		
		if (!player.customProperties.TryGetValue("kills", out kp)) { 
			return 0;
		}
		return (int)kp;
	}


	/// <summary>
	/// Returns -1 when no player has a "kills" value.
	/// </summary>
	public static int getHighestKills() {
		int most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			if (player == null) {continue;}
			
			object kp=-1;
			if (player.customProperties.TryGetValue("kills", out kp)) {
				if ((int)kp > most) {
					most = (int)kp;
					mostName = player.name;
				}
			} 
		}
		
		return most;
	}


	
	public static string getMostKills() {
		int most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kp=-1;
			if (player.customProperties.TryGetValue("kills", out kp)) {
				// The strict > keeps the first player in list order on ties. With no kills
				// anywhere the name stays empty but is still wrapped.
				if ((int)kp > most) {
					most = (int)kp;
					mostName = player.name;
				}
			} 
		}

		// Team 1 gets the first color tag, and any other result, including no team, gets the
		// second.
		if (GameManager.getPlayerTeam(mostName) == 1)
			mostName = "<color=#FF1F1FFF>" + mostName + "</color>";
		else 
			mostName = "<color=#0DAEFFFF>" + mostName + "</color>";

		return mostName;
	}
	
	
	public static string getMostDeaths() {
		int most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kp=-1;
			// Same scan as getMostKills but over "deaths".
			if (player.customProperties.TryGetValue("deaths", out kp)) {
				if ((int)kp > most) {
					most = (int)kp;
					mostName = player.name;
				}
			} 
		}
		
		if (GameManager.getPlayerTeam(mostName) == 1)
			mostName = "<color=#FF1F1FFF>" + mostName + "</color>";
		else 
			mostName = "<color=#0DAEFFFF>" + mostName + "</color>";
		
		return mostName;
	}
	

	public static string getHighestKDR() {
		float most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kills=-1;
			if (!player.customProperties.TryGetValue("kills", out kills)) {
				continue;
			} 
			
			object deaths=-1;
			if (!player.customProperties.TryGetValue("deaths", out deaths)) {
				continue;
			}
			
			// Kills over deaths as floats: 6 and 2 give 3. Zero deaths with kills gives infinity,
			// which beats any ratio; 0/0 gives NaN, which never wins.
			float kdr = (float)((int)kills) / (float)((int)deaths);
			if (kdr > most) {
				most = kdr;
				mostName = player.name;
			}
		}
		
		if (GameManager.getPlayerTeam(mostName) == 1)
			mostName = "<color=#FF1F1FFF>" + mostName + "</color>";
		else 
			mostName = "<color=#0DAEFFFF>" + mostName + "</color>";
		
		return mostName;
	}




	/// <summary>
	/// Plain-name versions of the scans above; each returns an empty string when no player has the
	/// property.
	/// </summary>
	public static string getMostKillsPlayer() {
		int most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kp=-1;
			if (player.customProperties.TryGetValue("kills", out kp)) {
				if ((int)kp > most) {
					most = (int)kp;
					mostName = player.name;
				}
			} 
		}
		
		return mostName;
	}
	
	
	public static string getMostDeathsPlayer() {
		int most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kp=-1;
			if (player.customProperties.TryGetValue("deaths", out kp)) {
				if ((int)kp > most) {
					most = (int)kp;
					mostName = player.name;
				}
			} 
		}
		
		return mostName;
	}
	
	
	public static string getHighestKDRPlayer() {
		float most = -1;
		string mostName = string.Empty;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList[i];
			
			object kills=-1;
			if (!player.customProperties.TryGetValue("kills", out kills)) {
				continue;
			} 
			
			object deaths=-1;
			if (!player.customProperties.TryGetValue("deaths", out deaths)) {
				continue;
			}
			
			float kdr = (float)((int)kills) / (float)((int)deaths);
			if (kdr > most) {
				most = kdr;
				mostName = player.name;
			}
		}
		
		return mostName;
	}









	public static void clearScoreboard() {
		GameObject content = GameObject.Find("ScoreboardContent");
		// Every child not tagged DoNotDelete is destroyed. Because Destroy is deferred, the
		// indices stay valid while looping.
		for (int i = 0; i < content.transform.childCount; i++) {
			if (content.transform.GetChild(i) != null && !content.transform.GetChild(i).tag.Equals("DoNotDelete"))
				Destroy(content.transform.GetChild(i).gameObject);
		}
	}
	
}
