/*
 * Runs a solo wave survival mode. Entering PreGame resets the counters and moves straight to
 * InProgress. In InProgress, tick spawns AI enemies one at a time and starts a larger wave once
 * none are queued or alive. At each new wave, the local player's weapons are reloaded and health
 * is restored. The local player's death switches to PostGame, shows wave, kills and accuracy, and
 * pays one coin per completed wave.
 */
using UnityEngine;
using System.Collections;

public class WaveSurvival : GameShell
{
	/// <summary>
	/// The wave.
	/// </summary>
	public int wave = 1;

	/// <summary>
	/// Number of living enemies.
	/// </summary>
	public int enemies = 0;

	/// <summary>
	/// Number of enemies to spawn.
	/// </summary>
	public int enemiesToSpawn = 2;

	/// <summary>
	/// A value below zero lets the next enemy spawn; each spawn sets it to 1.5 seconds, and init
	/// does not reset it.
	/// </summary>
	float spawnTimer;

	public int kills = 0;
	public int shotsFired = 0;
	public int shotsHit = 0;

	/// <summary>
	/// Called from both newGame and gameOver, so a run always restarts at wave 1 with two enemies
	/// queued.
	/// </summary>
	public override void init()
	{
		enemies = 0;
		enemiesToSpawn = 2;
		wave = 1;

		kills = 0;
		shotsFired = 0;
		shotsHit = 0;

		dead = false;
	}

	public override int minimumPlayers()
	{
		return 1;
	}

	public override int gameLength ()
	{
		return 300;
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
		tmp [0] = "Team 1";
		tmp [1] = "Team 2";
		return tmp;
	}

	public override bool isTeamMode()
	{
		return false;
	}

	public override void setTime()
	{
		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.room.customProperties;
		gameStart = (float)customProperties["start"];

		lastTimeRemaining = 1000;
	}

	public override int assignTeam(){
		int team = -1;
		PhotonPlayer player = PhotonNetwork.player;
		// Joins the smaller team, with team 1 on a tie; counts of 2 and 1 give team 2.
		if(GameManager.getTeamCount(1) > GameManager.getTeamCount(2)){
			team = 2;
			print ("team 2");
		}else{
			team = 1;
			print ("team 1");
		}
		playerTeam = team;
		return team;
	}

	//figure out who won, when game ends
	public override int winningTeam()
	{
		// Ties go to team 1.
		if(GameManager.getTeamPoints(1) >= GameManager.getTeamPoints(2))
			return 1;
		return 2;
	}

	//generic game-start function
	public override void newGame()
	{
		init ();
		gameOverSurvival.SetActive(false);
	}

	//generic game-over function
	public override void gameOver()
	{
		init ();
	}

	public override bool hasWon()
	{
		// This never ends the run; the local player's death does, through handleDeath.
		return false;
	}


	//Called by master client to change off the current game state
	//Actions should be identical with the respective tick match state
	public override void onGameStateChanged(GameState state)
	{
		switch(state)
		{
		case GameState.PreGame:
			newGame ();
			// PreGame does not wait for players: it resets and advances immediately.
			GameManager.instance.updateGameState ((int)GameState.InProgress);
			break;
		case GameState.InProgress:
			GameManager.setGameMessage("");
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
			break;
		case GameState.InProgress:
			// Spawns at most one enemy per 1.5 seconds, with at most nine alive at once, each two
			// units up and one left of a random spawn point.
			if (spawnTimer < 0 && enemiesToSpawn > 0 && enemies < 9) {
				PhotonNetwork.Instantiate ("AI Player", getRandomSpawn() + Vector3.up * 2 + Vector3.left, Quaternion.identity, 0);
				enemies++;
				enemiesToSpawn--;
				spawnTimer = 1.5f;
				updateEnemies ();
				Util.getText ("TimeLeft").text = Localization.getPhrase ("game.wave") + " " + wave;
			}
			spawnTimer -= Time.deltaTime;

			//new wave
			if(enemiesToSpawn < 1 && enemies < 1 && inProgress){
				wave++;
				// A wave holds wave+1 enemies: wave 2 queues 3, wave 5 queues 6.
				enemiesToSpawn = 2 + (wave-1);
				Util.getText ("TimeLeft").text = Localization.getPhrase ("game.wave") + " " + wave;
				updateEnemies();

				GameManager.gameShell.localPlayer.GetComponent<WeaponControl> ().reloadBothWeapons();
				GameManager.gameShell.localPlayer.GetComponent<Health> ().fullyHeal ();
			}
			break;
		case GameState.PostGame:
			break;
		}
	}

	public void updateEnemies(){
		// Counts living and queued enemies together, e.g. 2 alive and 3 queued shows 5.
		GameObject.Find ("Kills").transform.GetChild (0).GetComponent<UnityEngine.UI.Text>().text = Localization.getPhrase ("game.enemies") + ": " + (enemies + enemiesToSpawn);
	}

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
			player.SetCustomProperties (custom);
		}else{
			PhotonPlayer player = PhotonNetwork.player;
			ExitGames.Client.Photon.Hashtable custom = new ExitGames.Client.Photon.Hashtable();
			custom.Add ("team", playerTeam);
			custom.Add ("kills", 0);
			custom.Add ("deaths", 0);
			custom.Add ("level", Saving.getValue ("level"));
			custom.Add ("prestige", Saving.getValue ("prestige"));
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
		localPlayer = (PhotonNetwork.Instantiate ("Player", new Vector3 (177.95f, 553.26f, 1033.43f), Quaternion.identity, 0)).transform;
		localPlayer.position = getRandomSpawn ();
		localPlayer.FindChild ("Body").GetChild(0).GetChild (0).GetChild (0).GetChild(0).FindChild ("head").GetChild(0).gameObject.SetActive(true);
		localCamera = localPlayer.FindChild("Body").GetChild(0).GetChild (0).GetChild (0).GetChild(0).FindChild ("head").GetChild(0);
		localPlayer.GetComponent<TouchControl>().enabled = true;

		if(GameManager.useCustomSkin){
			localPlayer.GetComponent<PhotonView> ().RPC ("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
		}else{
			localPlayer.GetComponent<PhotonView> ().RPC ("setSkin", PhotonTargets.All, Saving.getValue ("character"));
		}

		PhotonNetwork.BackgroundTimeout = 60;
	}

	public override void handleDeath(Transform player, string killer, bool explosive){
		dead = true;
		GameManager.instance.updateGameState ((int)GameState.PostGame);
		gameOverSurvival.SetActive (true);
		Util.getText ("Wave").text = Localization.getPhrase ("game.wave") + ": " + wave;
		Util.getText ("KillCount").text = Localization.getPhrase ("game.kills") + ": " + kills;
		// Rounded percent, 0 with no shots; 7 hits from 9 shots gives 78.
		float accuracy = shotsFired > 0 ? Mathf.Round ((float)shotsHit / shotsFired * 100.0f) : 0f;
		Util.getText ("Accuracy").text = Localization.getPhrase ("game.accuracy") + ": " + accuracy + "%";
		int waveCoins = 0;
		// Dying in wave 1 pays 0, in wave 4 pays 3, capped at 100.
		waveCoins = Mathf.Clamp (wave - 1, 0, 100);
		Util.getText("RewardSurvival").text = Localization.getPhrase("game.reward") + ": " + waveCoins;
		Saving.incrementValue ("coins", waveCoins);
		Saving.saveGame (false);

		if(AdColony.IsVideoAvailable(MyV4VC.videoZone)){
			AdColony.ShowVideoAd(MyV4VC.videoZone);
		}else{
			print ("ad not ready: " + AdColony.StatusForZone(MyV4VC.videoZone));
		}
	}

	public override void handleRespawn(){
		// dead is set by handleDeath and cleared by init.
		if (dead && respawnTimer < 0.1f) {
			dead = false;
			GameManager.instance.deathCamera.SetActive(false); 
			GameManager.gameShell.deathScreen.SetActive (false);  
			spawnPlayer ();
		}
	}
}
