/*
 * Drives the main menu: it shows one child panel of the "Menus" object at a time, fills map, room
 * and loadout displays from saved values, and follows Photon's connection, lobby and room
 * callbacks until a level is loaded. openMenu and openMenuNoBack switch the active panel and then
 * call onLoad, whose per-menu switch either starts a connection or refreshes that panel, while
 * back returns to a single remembered panel. The static map field and GameManager.gameMode are
 * shared state: map cards, the room list and the create dialog set them, and the lobby and room
 * callbacks read them to match, create and load a room. The loadRooms and first flags decide
 * whether lobby callbacks open the room browser or run quick matchmaking.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MenuHandler : MonoBehaviour
{
	/// <summary>
	/// Parent of every menu panel. Panels are looked up by child name, so currentMenu, lastMenu and
	/// every argument to openMenu must match a child name exactly.
	/// </summary>
	public static Transform menus;
	/// <summary>
	/// Set in Awake, so it refers to whichever MenuHandler awoke last.
	/// </summary>
	public static MenuHandler instance;
	public Transform menuPlayer;
	public GameObject prestigeConfirmation;
	/// <summary>
	/// Map catalogue, rebuilt in Awake. setMaps and setMapDropdown filter it by game mode.
	/// </summary>
	public List<Map> maps = new List<Map> ();
	public GameObject mapsObj;
	public string currentMenu = "Main";
	/// <summary>
	/// An empty value means there is no previous panel, and back then does nothing.
	/// </summary>
	public string lastMenu = string.Empty;
	public Sprite mapSelected;
	public Sprite mapUnselected;
	public GameObject rooms;
	public GameObject loadingRooms;
	public GameObject buttons;
	/// <summary>
	/// True only while the RoomList panel is in use. It makes the lobby callbacks show the room
	/// browser instead of joining a random room.
	/// </summary>
	bool loadRooms = false;
	/// <summary>
	/// Scene name that OnJoinedRoom loads and that is sent as the "map" room property. The display
	/// name "Shipyard" is stored here as "ShipYard".
	/// </summary>
	public static string map = "Office";
	/// <summary>
	/// The highlighted room slot and the RoomInfo it points to. joinRoom needs both to be set.
	/// </summary>
	private GameObject lastRoom;
	private RoomInfo currentRoom;
	/// <summary>
	/// Lets the room-list callback build the browser only once per RoomList visit. onLoad clears it
	/// when RoomList opens.
	/// </summary>
	bool first = false;

	void Awake ()
	{

		Application.targetFrameRate = 120;
		instance = this;
		menuPlayer = GameObject.Find ("PlayerMenu").transform;
		menus = GameObject.Find ("Menus").transform;

		// All panels start hidden, so nothing is visible until some openMenu call activates one.
		for (int i = 0; i < menus.childCount; i++) {
			menus.GetChild (i).gameObject.SetActive (false);
		}

		// Every time this object awakes, the mode is reset to free-for-all and survival is
		// switched off.
		GameManager.gameMode = "freeforall";
		GameManager.survivalMode = false;

		maps.Clear ();
		// Each Map lists the modes it supports. Shipyard and Forest allow only freeforall, so they
		// drop out of the card and dropdown lists when any other mode is selected.
		maps.Add (new Map ("Warehouse", "Medium", new string[] { "freeforall", "teamdeathmatch", "infected" }));
		maps.Add (new Map ("Sandstorm", "Large", new string[] { "freeforall", "teamdeathmatch", "infected" }));
		maps.Add (new Map ("Factory", "Large", new string[] { "freeforall", "teamdeathmatch", "infected" }));
		maps.Add (new Map ("Shipyard", "Small", new string[] { "freeforall" }));
		maps.Add (new Map ("Farm", "Medium", new string[] { "freeforall", "teamdeathmatch", "infected" }));
		maps.Add (new Map ("Forest", "Small", new string[] { "freeforall" }));
	}

	public void selectRoom (GameObject go)
	{
		// The previous highlight is cleared before the null check, so selectRoom(null) simply
		// removes the selection.
		if (lastRoom != null) {
			lastRoom.GetComponent<Image> ().color = Color.white;
		}
		if (go == null) {
			return;
		}
		lastRoom = go;
		go.GetComponent<Image> ().color = Color.green;


		if (PhotonNetwork.GetRoomList () == null) {
			print ("photon null");
		}
		if (go.transform.GetChild (4).GetComponent<Text> () == null) {
			print ("text null");
		}
		// The fifth child of the slot holds the index text written by showRooms. That index is
		// applied to the current GetRoomList, so it assumes the list order has not changed since
		// the slots were built.
		currentRoom = PhotonNetwork.GetRoomList () [int.Parse (go.transform.GetChild (4).GetComponent<Text> ().text)];
	}

	public void joinRoom ()
	{
		if (currentRoom == null) {
			return;
		}
		if (lastRoom == null) {
			return;
		}
		// The mode and map are taken from the room's custom properties before joining, so
		// OnJoinedRoom loads the right scene. The casts expect the string values written by
		// createRoom and OnPhotonRandomJoinFailed.
		GameManager.gameMode = (string)currentRoom.customProperties ["gm"];
		map = (string)currentRoom.customProperties ["map"];
		PhotonNetwork.JoinRoom (currentRoom.name);
	}

	/// <summary>
	/// Converts a mode key into its display label, for example "teamdeathmatch" becomes "Team
	/// Deathmatch". Any unknown key, null included, gives an empty string.
	/// </summary>
	public string formatGameMode (string gameMode)
	{
		string s = string.Empty;
		switch (gameMode) {
		
		case "freeforall":
			return "Free For All";
		
		case "teamdeathmatch":
			return "Team Deathmatch";
		
		case "infected":
			return "Infected";
		}
		return s;
	}

	/// <summary>
	/// Inverse of formatGameMode; createRoom uses it on the dropdown label. The label must match
	/// exactly, otherwise the mode becomes an empty string.
	/// </summary>
	public string reverseFormatGameMode (string gameMode)
	{
		string s = string.Empty;
		switch (gameMode) {
		
		case "Free For All":
			return "freeforall";
		
		case "Team Deathmatch":
			return "teamdeathmatch";
		
		case "Infected":
			return "infected";
		}
		return s;
	}

	public void setMaps ()
	{
		// Old cards are removed first. Destroy takes effect at the end of the frame, so childCount
		// does not change while this loop runs.
		Transform t = mapsObj.transform;
		for (int i = 0; i < t.childCount; i++) {
			Destroy (t.GetChild (i).gameObject);
		}
		int counter = 0;
		for (int i = 0; i < maps.Count; i++) {
			Map map = maps [i];
			if (!Util.arrayContains (map.gameModes, GameManager.gameMode)) {
				continue;
			}
			// counter counts only the cards that are shown, so the x position is 20 + counter *
			// 256.6. The third card shown sits at 533.2.
			GameObject mapItem = (GameObject)Instantiate (Resources.Load ("Map"));
			mapItem.transform.SetParent (t);
			mapItem.transform.localScale = new Vector3 (1, 1, 1);
			mapItem.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (20 + (counter * 256.6f), -17.5f);
			mapItem.transform.GetChild (0).GetComponent<Text> ().text = map.name;
			// A size other than the three listed leaves the prefab's default label text.
			switch (map.size) {
			case "Small":
				mapItem.transform.GetChild (1).GetComponent<Text> ().text = Localization.getPhrase ("menu.sizesmall");	
				break;
			case "Medium":
				mapItem.transform.GetChild (1).GetComponent<Text> ().text = Localization.getPhrase ("menu.sizemedium");	
				break;
			case "Large":
				mapItem.transform.GetChild (1).GetComponent<Text> ().text = Localization.getPhrase ("menu.sizelarge");	
				break;
			}
			mapItem.transform.GetChild (2).GetComponent<Image> ().sprite = Resources.Load<Sprite> (map.name);
			// map is declared inside the loop body, so each button's lambda captures its own map
			// and loads that map when clicked.
			mapItem.GetComponent<Button> ().onClick.AddListener (() => {
				loadMap (map.name);
			});
			counter++;
		}
		// The content width follows the number of cards, 60 + counter * 256.6. Four cards give a
		// width of 1086.4.
		mapsObj.GetComponent<RectTransform> ().sizeDelta = new Vector2 (60 + (counter * 256.6f), 278);
	}

	/// <summary>
	/// The mode buttons must be named after the mode keys. The old mode's button gets the
	/// unselected sprite, the new one gets the selected sprite, and then the map cards are rebuilt
	/// for the new mode.
	/// </summary>
	public void setGamemode (GameObject go)
	{
		if (go == null)
			return;
		GameObject.Find (GameManager.gameMode).GetComponent<Image> ().sprite = mapUnselected;
		GameManager.gameMode = go.name;
		GameObject.Find (GameManager.gameMode).GetComponent<Image> ().sprite = mapSelected;
		setMaps ();
	}

	/// <summary>
	/// String version of the same switch. onLoad uses it to reset the PickMap panel to freeforall.
	/// </summary>
	public void setGamemode (string go)
	{
		if (go == null)
			return;
		GameObject.Find (GameManager.gameMode).GetComponent<Image> ().sprite = mapUnselected;
		GameManager.gameMode = go;
		GameObject.Find (GameManager.gameMode).GetComponent<Image> ().sprite = mapSelected;
		setMaps ();
	}

	public void showRooms ()
	{
		loadingRooms.SetActive (false);
		rooms.SetActive (true);
		Transform t = GameObject.Find ("RoomContent").transform;
		for (int i = 0; i < t.childCount; i++) {
			Destroy (t.GetChild (i).gameObject);
		}
		print ("Found " + PhotonNetwork.GetRoomList ().Length + " rooms");
		for (int i = 0; i < PhotonNetwork.GetRoomList ().Length; i++) {
			RoomInfo room = PhotonNetwork.GetRoomList () [i];
			GameObject slot = (GameObject)Instantiate (Resources.Load ("RoomSlot"));
			slot.transform.SetParent (t);
			slot.transform.localScale = new Vector3 (1, 1, 1);
			// Slots are stacked 50 units apart, so the slot at i = 3 sits at y = -150.
			slot.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0 + (i * -50));
			// Room names longer than 20 characters are shown as "Room".
			slot.transform.GetChild (0).GetComponent<Text> ().text = room.name.Length > 20 ? "Room" : room.name;
			slot.transform.GetChild (1).GetComponent<Text> ().text = (string)room.customProperties ["map"];
			slot.transform.GetChild (2).GetComponent<Text> ().text = room.playerCount + "/" + room.maxPlayers;
			slot.transform.GetChild (3).GetComponent<Text> ().text = formatGameMode ((string)room.customProperties ["gm"]);
			// Hidden index that selectRoom reads back to find the RoomInfo.
			slot.transform.GetChild (4).GetComponent<Text> ().text = string.Empty + i;
			slot.GetComponent<Button> ().onClick.AddListener (() => {
				selectRoom (slot);
			});
			// After the last slot, the content height is (n - 1) * 50 + 80, so 5 rooms give 280.
			// With no rooms the height is left unchanged.
			t.GetComponent<RectTransform> ().sizeDelta = new Vector2 (564, (i * 50) + 80);
		}
	}

	/// <summary>
	/// Photon calls this when the lobby's room list changes. A friend join is handled first, then
	/// the first showing of the room browser.
	/// </summary>
	void OnReceivedRoomListUpdate ()
	{
		// To join a friend, rooms are searched by name. On a match, the map and mode are copied,
		// the Loading panel opens and the room is joined. With no match, the social loading state
		// is reset, a message is shown and the connection is closed, and execution then continues
		// to the browser check.
		if (SocialControl.instance.joining) {
			for (int i = 0; i < PhotonNetwork.GetRoomList().Length; i++) {
				RoomInfo room = PhotonNetwork.GetRoomList () [i]; 
				if (room.name.Equals (SocialControl.instance.roomToJoin)) {
					map = (string)room.customProperties ["map"];
					GameManager.gameMode = (string)room.customProperties ["gm"];
					openMenu ("Loading");
					PhotonNetwork.JoinRoom (room.name);
					return;
				}
			}
			SocialControl.instance.setLoading ();
			Util.showMessage ("Failed to join room");
			PhotonNetwork.Disconnect ();
		}
		if (loadRooms) {
			if (!first) {
				showRooms ();
				first = true;
			}
		}
	}

	public void createRoom ()
	{
		// Reads the controls of the create-room dialog, which are found by their object names.
		Slider max = GameObject.Find ("Slider").GetComponent<Slider> ();
		Dropdown gm = GameObject.Find ("Gamemodes").GetComponent<Dropdown> ();
		Dropdown map = GameObject.Find ("Maps").GetComponent<Dropdown> ();
		InputField input = GameObject.Find ("InputField").GetComponent<InputField> ();

		// An empty room name is rejected before anything else happens.
		if (input.text.Length < 1) {
			Util.showMessage (Localization.getPhrase ("menu.noroomname"));
			return;
		}

		string selectedMap = map.options [map.value].text;
		// As in loadMap, the Shipyard display name is turned into its scene name.
		if (selectedMap.Equals ("Shipyard"))
			selectedMap = "ShipYard";
		MenuHandler.map = selectedMap;

		GameManager.gameMode = reverseFormatGameMode (gm.options [gm.value].text);
		Hashtable customProperties = new Hashtable { { "map", selectedMap }, { "gm", GameManager.gameMode } };
		// Listing these keys for the lobby makes "map" and "gm" readable from the RoomInfo entries
		// that showRooms and OnReceivedRoomListUpdate use.
		string[] roomProperties = { "map", "gm" };

		// The slider value is cast to byte, so any fractional part is dropped.
		RoomOptions roomOptions = new RoomOptions () { customRoomProperties = customProperties, isVisible = true, maxPlayers = (byte)max.value, isOpen = true, customRoomPropertiesForLobby = roomProperties };

		print ("create " + input.text);
		string name = input.text;
		// Each censored word is replaced by "****" using Replace, which is case-sensitive.
		for (int i = 0; i < NetworkPlayer.censoredWords.Length; i++) {
			name = name.Replace (NetworkPlayer.censoredWords [i], "****");
		}
		// A failure is reported through OnPhotonCreateRoomFailed, and success ends up in
		// OnJoinedRoom.
		PhotonNetwork.CreateRoom (name, roomOptions, TypedLobby.Default);
	}

	/// <summary>
	/// Turns the dropdown index into a mode key and rebuilds the map dropdown with the maps that
	/// support that mode. Any index above 2 leaves the key empty, so no map matches and the list
	/// stays empty.
	/// </summary>
	public void setMapDropdown ()
	{
		Dropdown gm = GameObject.Find ("Gamemodes").GetComponent<Dropdown> ();
		string gameMode = string.Empty;
		switch (gm.value) {
		case 0:
			gameMode = "freeforall";
			break;
		case 1:
			gameMode = "teamdeathmatch";
			break;
		case 2:
			gameMode = "infected";
			break;
		}
		Dropdown map = GameObject.Find ("Maps").GetComponent<Dropdown> ();
		map.ClearOptions ();
		for (int i = 0; i < maps.Count; i++) {
			Map m = maps [i];
			if (!Util.arrayContains (m.gameModes, gameMode)) {
				continue;
			}
			Dropdown.OptionData op = new Dropdown.OptionData (m.name);
			map.options.Add (op);
		}
	}

	public void setMaxPlayers ()
	{
		Slider max = GameObject.Find ("Slider").GetComponent<Slider> ();
		// The label reads as the localized phrase followed by ": (8)" when the slider is at 8.
		GameObject.Find ("MaxPlayers").GetComponent<Text> ().text = Localization.getPhrase ("menu.maxplayers") + ": (" + max.value + ")";
	}

	void OnPhotonCreateRoomFailed (object[] codeAndMsg)
	{
		print (codeAndMsg [0]);
		// Only the first element, compared as text, picks the message. Any other value shows the
		// general failure phrase.
		string val = codeAndMsg [0].ToString ();
		print (val);
		if (val.Equals ("32766")) {
			Util.showMessage (Localization.getPhrase ("menu.roomexists"));
		} else {
			Util.showMessage (Localization.getPhrase ("menu.roomfail"));
		}
	}

	public void onLoad (string menu)
	{
		// Every panel change, including back, first resets the skin creator's target position to
		// its default.
		SkinCreator.instance.dest = SkinCreator.instance.defaultPos;
		switch (menu) {
		
		case "Friends":
			loadRooms = false;
			break;
		
		case "SkinCreator":
			SkinCreator.instance.openMenu ();
			break;
		
		// Shows the loading view and connects. Because loadRooms is true, OnJoinedLobby then shows
		// the room list and its buttons.
		case "RoomList":
			first = false;
			rooms.SetActive (false);
			loadingRooms.SetActive (true);
			buttons.SetActive (false);
			loadRooms = true;
			// autoJoinLobby makes the client enter the lobby after connecting, which triggers
			// OnJoinedLobby.
			PhotonNetwork.autoJoinLobby = true;
			PhotonNetwork.ConnectUsingSettings ("pixel-strike-3d-" + Settings.VERSION);
			break;
		
		case "PickMap":
			setGamemode ("freeforall");
			break;
		
		// The Main panel clears any pending friend join and dresses the preview character in the
		// saved skin, weapon and weapon skin.
		case "Main":
			SocialControl.instance.joining = false;	
			if (Saving.getValue ("useCustomSkin").Equals ("true")) {
				menuPlayer.GetChild (0).GetChild (1).GetComponent<SkinnedMeshRenderer> ().material.mainTexture = SkinCreator.instance.getCurrentCustomSkin ();
			} else {
				menuPlayer.GetChild (0).GetChild (1).GetComponent<SkinnedMeshRenderer> ().material.mainTexture = Resources.Load<Texture> (Saving.getValue ("character") + "Skin");
			}
			// Fixed path to the right-hand weapon holder. All weapons are hidden, then only the
			// child named after the saved primary with "2" appended is shown.
			Transform primaryParent = menuPlayer.FindChild ("Body").GetChild (0).GetChild (0).GetChild (0).GetChild (0).FindChild ("r_arm").GetChild (0).GetChild (0);
			for (int i = 0; i < primaryParent.childCount; i++) {
				primaryParent.GetChild (i).gameObject.SetActive (false);
			}
			primaryParent.FindChild (Saving.getValue ("primary") + "2").gameObject.SetActive (true);

			Transform primary = primaryParent.FindChild (Saving.getValue ("primary") + "2");
			// When a WeaponSkin's name matches the saved primarySkin, its texture goes on every
			// child named or tagged "Gun", on that child's direct children, and on every other
			// child except MuzzleFlash and Camera.
			WeaponSkin[] skins = primary.GetComponents<WeaponSkin> ();
			foreach (WeaponSkin skin in skins) {
			
				if (skin.name.Equals (Saving.getValue ("primarySkin"))) {
					for (int i = 0; i < primary.childCount; i++) {
						if (primary.GetChild (i).name.Equals ("Gun") || primary.GetChild (i).tag.Equals ("Gun")) {
							Transform t = primary.GetChild (i);
							if (t.GetComponent<MeshRenderer> () != null) {
								t.GetComponent<MeshRenderer> ().material.mainTexture = skin.texture;
							}
							for (int t2 = 0; t2 < t.childCount; t2++) {
								if (t.GetChild (t2).GetComponent<MeshRenderer> () != null) {
									t.GetChild (t2).GetComponent<MeshRenderer> ().material.mainTexture = skin.texture;
								}
							}
						} else if (!primary.GetChild (i).name.Equals ("MuzzleFlash") && !primary.GetChild (i).name.Equals ("Camera")) {
							if (primary.GetChild (i).GetComponent<MeshRenderer> () != null) {
								primary.GetChild (i).GetComponent<MeshRenderer> ().material.mainTexture = skin.texture;
							}
						}
					}
				}
			}

			Util.getText ("Version").text = "v" + Settings.VERSION;
			Util.getText ("Rank").text = Saving.getValue ("level");
			GameObject.Find ("RankIcon").GetComponent<Image> ().sprite = Ranking.getRankIcon (Saving.getValue ("prestige"), Saving.getValue ("level"));		
			GameObject.Find ("XPRemaining").GetComponent<Text> ().text = Ranking.xpToNextLevel (int.Parse (Saving.getValue ("level")), int.Parse (Saving.getValue ("xp"))) + "xp";
			// Bar width is xp / xpForNextLevel * 155.19, clamped to 0..155.19, so 50 of 200 xp
			// gives 38.80. The Vector3 becomes a Vector2, dropping the 37.18 z value.
			GameObject.Find ("XPBar").GetComponent<RectTransform> ().sizeDelta = new Vector3 (Mathf.Clamp ((int.Parse (Saving.getValue ("xp")) / (float)Ranking.xpForNextLevel (int.Parse (Saving.getValue ("level")))) * 155.19f, 0, 155.19f), 37.18f);
			break;
		case "Store":
			setSmallIcons ();
			break;
		// Quick match: loadRooms is false, so OnJoinedLobby calls JoinRandomRoom with the current
		// map and mode.
		case "FindGame":
			loadRooms = false;
			PhotonNetwork.playerName = Saving.getValue ("name");
			PhotonNetwork.autoJoinLobby = true;
			PhotonNetwork.ConnectUsingSettings ("pixel-strike-3d-" + Settings.VERSION);
			break;
		case "Cases":
			Util.getText ("CaseBalance2").text = "You have " + Saving.getValue ("cases") + " cases";
			break;
		case "Case":
			CaseManager.instance.displayPotentialItems ();
			Util.getText ("CaseText").text = Localization.getPhrase ("menu.youhave") + " " + Saving.getValue ("cases") + " " + Localization.getPhrase ("menu.cases");
			break;
		case "Settings":
			// Every language marker is hidden first, so only the current language ends up
			// highlighted.
			for (int i = 0; i < Localization.languages.Length; i++) {
				GameObject.Find (Localization.languages [i]).GetComponent<Image> ().enabled = false;
			}
			GameObject.Find (Localization.language).GetComponent<Image> ().enabled = true;
			GameObject.Find ("InputField").GetComponent<InputField> ().text = Saving.getValue ("name");
			break;
		}
	}

	/// <summary>
	/// The first three types (the weapons) load the sprite "&lt;item&gt;_&lt;skin&gt;" with spaces
	/// removed, unless the skin is "Stock". An item "A B" with skin "C D" loads "AB_CD".
	/// </summary>
	public void setSmallIcons ()
	{
		string[] types = new string[] { "Primary", "Secondary", "Melee", "Equipment", "Perk", "Character" };
		
		for (int i = 0; i < types.Length; i++) {
			if (i == 0 || i == 1 || i == 2) {
				print (Saving.getValue (types [i].ToLower ()).Replace (" ", string.Empty) + "_" + Saving.getValue (types [i].ToLower () + "Skin").Replace (" ", string.Empty));
				if (!Saving.getValue (types [i].ToLower () + "Skin").Equals ("Stock")) {
					GameObject.Find (types [i] + "Small").GetComponent<Image> ().sprite = Resources.Load<Sprite> (Saving.getValue (types [i].ToLower ()).Replace (" ", string.Empty) + "_" + Saving.getValue (types [i].ToLower () + "Skin").Replace (" ", string.Empty));	
				} else {
					GameObject.Find (types [i] + "Small").GetComponent<Image> ().sprite = Resources.Load<Sprite> (Saving.getValue (types [i].ToLower ()).Replace (" ", string.Empty));	
				}
			} else if (i == 5 && Saving.getValue ("useCustomSkin").Equals ("true")) {
				// With a custom skin, the 8x8 block starting at pixel (8, 16) is copied into a new
				// texture. Point filtering keeps the pixels sharp, and Apply uploads the pixels
				// before the sprite is created.
				Texture2D customText = SkinCreator.instance.getCurrentCustomSkin ();
				Texture2D newText = new Texture2D (8, 8);
				newText.SetPixels (0, 0, 8, 8, customText.GetPixels (8, 16, 8, 8));
				newText.filterMode = FilterMode.Point;
				newText.Apply ();

				GameObject.Find (types [i] + "Small").GetComponent<Image> ().sprite = Sprite.Create (newText, new Rect (0f, 0f, newText.width, newText.height), Vector2.zero);
			} else {
				GameObject.Find (types [i] + "Small").GetComponent<Image> ().sprite = Resources.Load<Sprite> (Saving.getValue (types [i].ToLower ()).Replace (" ", string.Empty));
			}
		}
	}


	public void saveSettings ()
	{
		string text = GameObject.Find ("InputField").GetComponent<InputField> ().text;
		bool containsBadWord = false;
		// The name is rejected if it contains any censored word, otherwise it is saved and Main
		// opens.
		for (int i = 0; i < NetworkPlayer.censoredWords.Length; i++) {
			if (text.Contains (NetworkPlayer.censoredWords [i])) {
				containsBadWord = true;
			}
		}
		if (containsBadWord) {
			Util.showMessage (Localization.getPhrase ("menu.badname"));
			return;
		}
		Saving.setValue ("name", text);
		Saving.saveGame (false);
		openMenu ("Main");
	}

	void OnJoinedLobby ()
	{
		// A friend join is finished by OnReceivedRoomListUpdate, so lobby entry does nothing in
		// that case.
		if (SocialControl.instance.joining) {
			return;
		}

		if (loadRooms) {
			showRooms ();
			buttons.SetActive (true);
			return;
		}
		Hashtable customProperties = new Hashtable { { "map", map }, { "gm", GameManager.gameMode } };
		print ("join map: " + map);
		RoomOptions roomOptions = new RoomOptions () { customRoomProperties = customProperties, isVisible = true, maxPlayers = 8 };
		// Looks for any room whose map and gm properties equal the current values and that has a
		// maximum of 8 players.
		PhotonNetwork.JoinRandomRoom (customProperties, 8);
	}

	void OnPhotonRandomJoinFailed ()
	{
		Debug.Log ("Join failed. Creating room...");
		Hashtable customProperties = new Hashtable { { "map", map }, { "gm", GameManager.gameMode } };
		print ("join map: " + map);
		string[] roomProperties = { "map", "gm" };
		RoomOptions roomOptions = new RoomOptions () { customRoomProperties = customProperties, isVisible = true, maxPlayers = 8, isOpen = true, customRoomPropertiesForLobby = roomProperties };
		roomOptions.isVisible = true;
		// A null name lets Photon choose one. The room carries the same properties and lists them
		// for the lobby, so later random joins can match it.
		PhotonNetwork.CreateRoom (null, roomOptions, TypedLobby.Default);
	}

	void OnFailedToConnectToPhoton (DisconnectCause cause)
	{
		openMenu ("Main");
		string text = "Network unavailable";
		// Only MaxCcuReached gets its own wording. Every other cause shows "Network unavailable".
		if (cause == DisconnectCause.MaxCcuReached) {
			text = "Game server is full. Please try again later.";
		}
		Util.showMessage ("Unable to connect to game server: " + text);
	}

	void OnPhotonJoinRoomFailed ()
	{
		if (SocialControl.instance.joining) {
			// A failed friend join returns to the Friends panel and resets the social loading
			// state before the message is shown.
			openMenu ("Friends");
			SocialControl.instance.setLoading ();
		}
		Util.showMessage ("Failed to join game");
	}

	void OnJoinedRoom ()
	{
		Debug.Log ("Joined room.");	
		// Survival goes straight to Forest and skips the name check.
		if (GameManager.survivalMode) {
			PhotonNetwork.LoadLevel ("Forest");
			return;
		}
		// If another player's name matches ours ignoring case, the first free "<their name>(i)"
		// for i from 1 to 99 becomes our name. With "Ace" and "Ace(1)" both present, we become
		// "Ace(2)".
		foreach (PhotonPlayer player in PhotonNetwork.otherPlayers) {
			if (player.name.ToLower ().Equals (PhotonNetwork.playerName.ToLower ())) {
				for (int i = 1; i < 100; i++) {
					string name = player.name + "(" + i + ")";
					bool taken = false;
					foreach (PhotonPlayer player2 in PhotonNetwork.otherPlayers) {
						if (player2.name.Equals (name)) {
							taken = true;
						}
					}
					if (taken) {
						continue;
					}
					PhotonNetwork.playerName = name;
					break;
				}
			}
		}
		// The message queue is paused before the level load starts and stays paused until
		// something sets it back to true.
		PhotonNetwork.isMessageQueueRunning = false;
		PhotonNetwork.LoadLevel (map);
	}

	public void refreshInfo ()
	{
		Util.getText ("Balance").text = Saving.getValue ("coins");
	}

	public void prestige ()
	{
		// Prestige requires being at max level with no xp left to earn and being below max
		// prestige. Each failed check shows its own message.
		int lv = int.Parse (Saving.getValue ("level"));
		if (lv < Ranking.maxLevel) {
			Util.showMessage (Localization.getPhrase ("menu.belvl40"));
			return;
		}
		if (Ranking.xpToNextLevel (lv, int.Parse (Saving.getValue ("xp"))) > 0) {
			Util.showMessage (Localization.getPhrase ("menu.finishlvl40"));
			return;
		}
		if (int.Parse (Saving.getValue ("prestige")) >= Ranking.maxPrestige) {
			Util.showMessage (Localization.getPhrase ("menu.maxprestige"));
			return;
		}	
		Saving.setValue ("xp", "0");
		Saving.setValue ("level", "1");
		Saving.incrementValue ("prestige", 1);
		// After the reset, the level is 1, so only perks with levelUnlocked of 1 or less stay
		// owned. The saved perk is set to a default.
		for (int i = 0; i < StoreManager.storeItems.Count; i++) {
			StoreItem item = StoreManager.storeItems [i];
			if (item.type.Equals ("Perk")) {
				if (int.Parse (Saving.getValue ("level")) >= item.levelUnlocked) {
					item.owned = true;
				} else {
					item.owned = false;
				}
			}
		}
		Saving.setValue ("perk", "Hollow Points");
		Saving.saveGame (false);
		onLoad ("Main");
		Util.showMessage (Localization.getPhrase ("menu.prestige") + " " + Saving.getValue ("prestige"));
		SocialControl.instance.tryBackupData ();
	}

	public void startSurvival ()
	{
		// In offline mode the random join leads to OnJoinedRoom, which loads Forest because
		// survivalMode is set.
		GameManager.survivalMode = true;
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.JoinRandomRoom ();
	}

	public void loadMap (GameObject go)
	{
		loadMap (go.name);
	}

	public void loadMap (string mapName)
	{
		// Turns off any offline mode left from survival before opening FindGame, which connects
		// online.
		PhotonNetwork.offlineMode = false;
		if (mapName.Equals ("Shipyard")) {
			map = "ShipYard";
		} else {
			map = mapName;
		}
		openMenu ("FindGame");
	}

	public void openMenu (string menu)
	{
		// Only one step of history is kept: the panel being left becomes lastMenu.
		lastMenu = currentMenu;
		menus.FindChild (currentMenu).gameObject.SetActive (false);
		menus.FindChild (menu).gameObject.SetActive (true);
		currentMenu = menu;
		onLoad (menu);
	}

	/// <summary>
	/// Same switch as openMenu, but lastMenu is left as it was, so back skips this panel.
	/// </summary>
	public void openMenuNoBack (string menu)
	{
		menus.FindChild (currentMenu).gameObject.SetActive (false);
		menus.FindChild (menu).gameObject.SetActive (true);
		currentMenu = menu;
		onLoad (menu);
	}

	public void back ()
	{
		if (!lastMenu.Equals (string.Empty)) {
			menus.FindChild (lastMenu).gameObject.SetActive (true);
			menus.FindChild (currentMenu).gameObject.SetActive (false);
			switch (currentMenu) {
			case "RoomList":
				// Leaving RoomList closes the connection that its onLoad opened.
				PhotonNetwork.Disconnect ();
				break;
			}
			currentMenu = lastMenu;
			// Clearing lastMenu means a second back does nothing until another openMenu call.
			lastMenu = string.Empty;
			onLoad (currentMenu);
		}
	}

	/// <summary>
	/// Opens an external web page with the system's default handler.
	/// </summary>
	public void openTwitter ()
	{
		Application.OpenURL ("https://twitter.com/studio_example");
	}
}
