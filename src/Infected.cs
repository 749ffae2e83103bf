/*
 * Runs an infection match on each client on top of the shared game shell. Everyone starts as a
 * survivor on team 1. Once two players are in the room, the master client starts a countdown,
 * picks one random player and broadcasts onInfection. After that, each survivor who dies during
 * the match broadcasts its own infection. onInfection moves the named local player to team 2 and
 * respawns it as a zombie. tick drives the countdown text, respawn timing and the post-game
 * restart, while firstInfected, infectCountdown and infected carry the match phase between calls
 * and are reset on PreGame.
 */
using UnityEngine;
using System.Collections;

public class Infected : GameShell
{
	/// <summary>
	/// Network time at which the first infection fires; every client receives it through
	/// setInfectTimer.
	/// </summary>
	public float infectTime;
	/// <summary>
	/// The master sets this directly; other clients get it through setInfectTimer, and onInfection
	/// clears it.
	/// </summary>
	public bool infectCountdown;
	/// <summary>
	/// Stops the master from picking a second random player and gates hasWon.
	/// </summary>
	public bool firstInfected;
	public bool infected = false;
	public bool firstKill;

	/// <summary>
	/// Also added to the game end time, so the countdown does not shorten the 120-second round.
	/// </summary>
	public float infectDelay = 10.0f;

	public override void init()
	{
	}

	public override int minimumPlayers()
	{
		return 2;
	}

	public override int gameLength ()
	{
		return 120;
	}

	public override string[] scoreboardValues()
	{
		string[] tmp = new string[2];
		tmp [0] = "Deaths";
		tmp [1] = "Kills";
		return tmp;
	}

	public override string[] teamNames()
	{
		string[] tmp = new string[2];
		tmp [0] = "Survivors";
		tmp [1] = "Infected";
		return tmp;
	}

	public override bool isTeamMode()
	{
		return true;
	}

	public override void setTime()
	{
		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.room.customProperties;
		gameStart = (float)customProperties ["start"];
		
		lastTimeRemaining = 1000;
	}

	/// <summary>
	/// Every player joins as a survivor; only infection moves a player to team 2.
	/// </summary>
	public override int assignTeam(){
		int team = 1; //survivors
		playerTeam = team;
		return team;
	}

	//figure out who won, when game ends
	public override int winningTeam()
	{
		// Infected win only when team 1 is empty; any remaining survivor gives the round to team
		// 1.
		if(GameManager.getTeamCount(1) == 0)
			return 2; //infected wins
		return 1;	  //survivors win
	}

	//generic game-start function
	public override void newGame()
	{
	}

	//generic game-over function
	public override void gameOver()
	{
	}

	public override bool hasWon()
	{
		// No result before the first infection; after it, the round ends when team 2 holds at
		// least as many members as the room has players, or is empty.
		return firstInfected && (GameManager.getTeamCount (2) >= PhotonNetwork.playerList.Length ||
			GameManager.getTeamCount (2) == 0); //everyone is dead or on infected team
	}

	public void setInfectTimer(float time){
		infectTime = time;
		infectCountdown = true;
	}

	/// <summary>
	/// Runs on every client for each infection, whether it is the master's pick or a dying
	/// survivor's own broadcast. Only the client whose name matches switches team and respawns. The
	/// master also resets the end time to now plus 120 seconds, so each infection restarts the
	/// clock.
	/// </summary>
	public void onInfection(string infectPlayer){

		ChatManager.addMessage (infectPlayer + " has been infected!");

		if (PhotonNetwork.playerName.Equals (infectPlayer)) {
			setTeam (2);
			infected = true;
			GameManager.instance.destroyLocalPlayer ();
			spawnPlayer ();
		}
		if(PhotonNetwork.isMasterClient)
			setTime((float)PhotonNetwork.time + gameLength ());

		if(!firstInfected)
			GameManager.instance.updateGameState((int)GameState.InProgress);

		// firstKill turns true from the second infection on, because firstInfected is still false
		// during the first call.
		if (firstInfected && !firstKill)
			firstKill = true;

		GameManager.setGameMessage ("");
		// Set only after the checks above, so they can tell whether this was the first infection.
		firstInfected = true;
		infectCountdown = false;

		Debug.LogWarning ("INFECTED " + infectPlayer);
	}

	//Called by master client to change off the current game state
	//Actions should be identical with the respective tick match state
	public override void onGameStateChanged(GameState state)
	{
		switch(state)
		{
		case GameState.PreGame:
			firstInfected = false;
			infectCountdown = false;
			infected = false;
			firstKill = false;
			setTeam(1);
			setPlayerProperties(false);
			break;
		case GameState.InProgress:
			GameManager.setGameMessage("");
			//notification of infection
			if(getElapsedTime() > 11){
				setTeam (2);
				firstInfected = true;
				infectCountdown = false;
				firstKill = true;
				infected = true;
				GameManager.instance.destroyLocalPlayer ();
				spawnPlayer ();
			}
			break;
		case GameState.PostGame:
			break;
		}
	}

	//Called by master client to change game state
	public override void tick()
	{
		switch (GameManager.getGameState ())
		{
		case GameState.PreGame:
			// Example: at network time 500 the deadline becomes 510 and the game end becomes 630.
			if(PhotonNetwork.isMasterClient && !infectCountdown && !firstInfected && PhotonNetwork.playerList.Length >= minimumPlayers()){

				setTime((float)PhotonNetwork.time + gameLength() + infectDelay);
				setFirstStart();

				photonView.RPC("setInfectTimer", PhotonTargets.All, (float)PhotonNetwork.time + infectDelay);

				infectCountdown = true;
			}else if(infectCountdown){ //notice the lack of masterclient condition here 

				// Shows whole seconds left, e.g. 3.7 shows as 3. Past the deadline, only the
				// master picks, and firstInfected stops it from repeating on later ticks.
				float delta = infectTime - (float)PhotonNetwork.time;
				if(delta > 0) {
					GameManager.setGameMessage ("Infection in " + Mathf.FloorToInt (delta));
				}else if(PhotonNetwork.isMasterClient && !firstInfected) {
					// The integer Random.Range excludes its upper bound, so the index stays inside
					// playerList.
					PhotonPlayer player = PhotonNetwork.playerList [Random.Range (0, PhotonNetwork.playerList.Length)];
					photonView.RPC ("onInfection", PhotonTargets.All, player.name);
					firstInfected = true;
				}
			}
			break;
		case GameState.InProgress:
			// respawnTimer starts at respawnWait from handleDeath and keeps falling below zero,
			// which drives the inactivity check.
			if(dead){
				respawnTimer -= Time.deltaTime;
				if(respawnTimer > 0){ //show time of respawn
					System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(respawnTimer);
					// Shows whole seconds plus tenths. For example, 2.345 s appears as "2.3s" and
					// 2.05 s as "2.0s".
					respawnTime.text = Localization.getPhrase("game.respawn") + " (" + timeSpan.Seconds + "." + Mathf.FloorToInt(timeSpan.Milliseconds / 100f).ToString() + "s)";
				}else{ //show respawn button
					respawnTime.text = Localization.getPhrase("game.respawn");
					// Turns the respawn button green; handleDeath resets it to grey.
					deathScreen.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = new Color(0.137f,0.486f,0.058f);
				}
				if(respawnTimer < -120){ //inactivity disconnect after two minutes
					print ("Disconnected due to inactivity.");
					Util.scheduleMessage(Localization.getPhrase("game.inactivity"));
					PhotonNetwork.Disconnect();
				}
			}

			break;
		case GameState.PostGame:
			float remaining = newGameTimer - (float)PhotonNetwork.time;
			if(remaining > 0)
				nextRoundLabel.text = "Game starts in " + Mathf.RoundToInt(remaining);
			if(PhotonNetwork.isMasterClient){
				if(newGameTimer == -10){ //do not trigger again
				}else if(remaining <= 0){
					GameManager.instance.broadcastGameState(GameState.PreGame);
				}
			}
			break;
		}
	}

	/// <summary>
	/// first asks assignTeam, which returns 1; later calls reuse playerTeam, so a zombie keeps team
	/// 2.
	/// </summary>
	public override void setPlayerProperties(bool first)
	{
		if(first){
			PhotonPlayer player = PhotonNetwork.player;
			ExitGames.Client.Photon.Hashtable custom = new ExitGames.Client.Photon.Hashtable();
			custom.Add ("team", assignTeam ());
			custom.Add ("kills", 0);
			custom.Add ("deaths", 0);
			custom.Add ("level", Saving.getValue ("level"));
			custom.Add ("prestige", Saving.getValue ("prestige"));
			custom.Add("uid", SocialControl.userId);
			player.SetCustomProperties (custom);
		}else{
			PhotonPlayer player = PhotonNetwork.player;
			ExitGames.Client.Photon.Hashtable custom = new ExitGames.Client.Photon.Hashtable();
			custom.Add ("team", playerTeam);
			custom.Add ("kills", 0);
			custom.Add ("deaths", 0);
			custom.Add ("level", Saving.getValue ("level"));
			custom.Add ("prestige", Saving.getValue ("prestige"));
			custom.Add("uid", SocialControl.userId);
			player.SetCustomProperties (custom);
		}
	}

	public override bool addKill()
	{
		return true;
	}

	public override bool addDeath()
	{
		return true;
	}

	public override void spawnPlayer (){
		GameManager.instance.destroyLocalPlayer ();
		if(!PhotonNetwork.isMasterClient)
			PhotonNetwork.BackgroundTimeout = 45;
		else
			PhotonNetwork.BackgroundTimeout = 15;
		// Spawned at a fixed point, then moved to a random spawn; the head's first child becomes
		// the local camera.
		localPlayer = (PhotonNetwork.Instantiate ("Player", new Vector3 (177.95f, 553.26f, 1033.43f), Quaternion.identity, 0)).transform;
		localPlayer.position = getRandomSpawn ();
		localPlayer.FindChild ("Body").GetChild(0).GetChild (0).GetChild (0).GetChild(0).FindChild ("head").GetChild(0).gameObject.SetActive(true);
		localCamera = localPlayer.FindChild("Body").GetChild(0).GetChild (0).GetChild (0).GetChild(0).FindChild ("head").GetChild(0);
		localPlayer.GetComponent<TouchControl>().enabled = true;
		localPlayer.GetComponent<WeaponControl> ().unscope ();

		if(infected){ //player is infected! use zombie skin
			localPlayer.GetComponent<PhotonView> ().RPC ("setSkin", PhotonTargets.All, "Zombie");
		}else{
			if(GameManager.useCustomSkin){
				localPlayer.GetComponent<PhotonView> ().RPC ("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
			}else{
				localPlayer.GetComponent<PhotonView> ().RPC ("setSkin", PhotonTargets.All, Saving.getValue ("character"));
			}
		}
	}

	/// <summary>
	/// A survivor who dies during InProgress infects itself by broadcasting its own name. This
	/// check runs before dead is set, so it uses the survivor's infected flag before the change.
	/// </summary>
	public override void handleDeath(Transform player, string killer, bool explosive)
	{
		PhotonView playerView = player.GetComponent<PhotonView> ();
		WeaponControl ctrl = player.GetComponent<WeaponControl> ();
		ctrl.unscope ();
		string character = "";
		if (infected) {
			character = "Zombie";
		} else {
			character = Saving.getValue ("character");
		}
		if (!infected) {
			// A gunshot ragdoll follows the killer's facing; an explosive one flies upward and
			// away from the equipment. Zombies never send the custom-skin flag.
			if (!explosive) {
				playerView.RPC ("spawnRagdoll", PhotonTargets.All, GameManager.getPlayerTransformByName (killer).forward, Saving.getValue ("character"), killer, explosive, GameManager.useCustomSkin);
			} else {
				playerView.RPC ("spawnRagdoll", PhotonTargets.All, Vector3.up + -(localPlayer.GetComponent<WeaponControl> ().equipment.position - localPlayer.position).normalized, Saving.getValue ("character"), killer, explosive, GameManager.useCustomSkin);
			}
		} else {
			if (!explosive) {
				playerView.RPC ("spawnRagdoll", PhotonTargets.All, GameManager.getPlayerTransformByName (killer).forward, character, killer, explosive, false);
			} else {
				playerView.RPC ("spawnRagdoll", PhotonTargets.All, Vector3.up + -(localPlayer.GetComponent<WeaponControl> ().equipment.position - localPlayer.position).normalized, character, killer, explosive, false);
			}
		}

		PhotonNetwork.Destroy (playerView);
		GameManager.instance.deathCamera.SetActive (true);
		GameManager.instance.deathCamera.transform.position = player.position + player.up * 2;
		GameManager.instance.deathCamera.GetComponent<DeathCamera> ().target = GameManager.getPlayerTransformByName (killer);
		GameManager.gameShell.deathScreen.SetActive (true);
		GameManager.gameShell.deathScreen.transform.GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text> ().text = Localization.getPhrase ("game.killedby") + " " + killer;
		respawnTimer = respawnWait;
		deathScreen.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = new Color(0.352f,0.352f,0.352f);
		if(AdColony.IsV4VCAvailable(MyV4VC.zoneId) && !PhotonNetwork.isMasterClient){
			deathScreen.transform.GetChild(2).gameObject.SetActive(true);
		}
		if (!infected && GameManager.getGameState () == GameState.InProgress) {
			GetComponent<PhotonView> ().RPC ("onInfection", PhotonTargets.All, PhotonNetwork.playerName);
		}
			
		dead = true;
	}


	public override void handleRespawn ()
	{
		// spawnPlayer picks the skin from the infected flag at the moment of respawn.
		if (dead && respawnTimer < 0.1f) {
			dead = false;
			GameManager.instance.deathCamera.SetActive(false); 
			GameManager.gameShell.deathScreen.SetActive (false);  
			spawnPlayer ();
		}
	}
}
