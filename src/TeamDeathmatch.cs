/*
 * A two-team deathmatch mode built on GameShell: 50 points to win, 300-second rounds and at least
 * 2 players. The tick loop drives the round: in PreGame the master client starts it once enough
 * players are in and broadcasts InProgress, during InProgress the local respawn countdown runs,
 * and in PostGame the master moves everyone back to PreGame when newGameTimer passes.
 * onGameStateChanged reacts to those broadcasts by writing player properties or reading the start
 * time from the room. handleDeath, tick and handleRespawn share dead and respawnTimer: a death
 * sets the timer, tick lowers it each frame, and handleRespawn spawns again once it runs out.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class TeamDeathmatch : GameShell {
    /// <summary>
    /// Stays true until the first PreGame, so only that state assigns a team; later rounds reuse
    /// playerTeam.
    /// </summary>
    bool first = true;

	public TeamDeathmatch() {

	}

    public override void init() {
        // hasWon compares both team totals against this, so the first team to reach 50 ends the
        // round.
        this.pointsToWin = 50;
        this.respawnWait = 4f; // This is the *respawn* wait time.  (respawnWaitTime is for the delay it takes to respawn after death, found in GameShell.cs)
    }

    public override int minimumPlayers() {
        return 2;
    }

    public override int gameLength() {
        return 300;
    }

    public override string[] scoreboardValues() {
        string[] s = new string[2];
        s[0] = "Deaths";
        s[1] = "Kills";
        return s;
    }

    public override string[] teamNames() {
        string[] s = new string[2];
        s[0] = "Team 1";
        s[1] = "Team 2";
        return s;
    }

    public override bool isTeamMode() {
        return true;
    }

    public override void setTime() {
        Hashtable ht = PhotonNetwork.room.customProperties;

        // The room's "start" property must hold a boxed float, or this unboxing cast throws.
        this.gameStart = (float)ht["start"];
        this.lastTimeRemaining = 1000;
    }

    // Returns the team the player is assigned to.  -1 if no team assigned.
    public override int assignTeam() {
        int team = -1;
        PhotonPlayer thePlayer = PhotonNetwork.player;

        // Ties go to team 1, so with 3 against 3 the player joins team 1, and with 4 against 3
        // joins team 2.
        if (GameManager.getTeamCount(1) > GameManager.getTeamCount(2)) {
            team = 2;
            print("team 2");
        }
        else {
            team = 1;
            print("team 1");
        }
        playerTeam = team;
        return team;
    }

    public override int winningTeam() {
        // A draw counts as a win for team 1, so 30 against 30 returns 1.
        if (GameManager.getTeamPoints(1) >= GameManager.getTeamPoints(2)) {
            return 1;
        }
        else {
            return 2;
        }
    }

    public override void newGame() {
    }

    public override void gameOver() {
    }

    public override bool hasWon() {
        // Ends the round on whichever comes first, under one second left or either team at
        // pointsToWin, so 50 kills end it even with time remaining.
        return (this.getTimeRemaining() < 1 || GameManager.getTeamPoints(1) >= this.pointsToWin || GameManager.getTeamPoints(2) >= this.pointsToWin);
    }

    public override void onGameStateChanged(GameState state) {
        switch (state) {
            case GameState.PreGame:
                // Passes the current value of first, then clears it so the next PreGame reuses the
                // team.
                this.setPlayerProperties(first);
                first = false;
                break;
            case GameState.InProgress:
                this.setTime();
                GameManager.setGameMessage(string.Empty);
                break;
            case GameState.PostGame:
                break;
        }
    }

    public override void tick() {
        switch (GameManager.getGameState()) {
            case GameState.PreGame:
                // Only the master client starts the round, so one end time is set and broadcast.
                if (PhotonNetwork.isMasterClient) {
                    if (PhotonNetwork.playerList.Length >= minimumPlayers()) {
                        // The end time is network time plus 300 seconds, shared across clients.
                        this.setTime((float)PhotonNetwork.time + this.gameLength());
                        this.setFirstStart();
                        GameManager.instance.broadcastGameState(GameState.InProgress);
                    }
                }
                break;

            case GameState.InProgress:

                if (this.dead == true) {
                    // The timer keeps falling past zero while the player stays dead, which the
                    // inactivity check below depends on.
                    this.respawnTimer = this.respawnTimer - Time.deltaTime;

                    if (this.respawnTimer > 0) {
                        System.TimeSpan time = System.TimeSpan.FromSeconds(this.respawnTimer);
                        // Shows whole seconds plus tenths, e.g. 2.37s left gives Seconds 2 and
                        // Milliseconds 370, shown as "2.3s" (and 2.05s as "2.0s").
                        this.respawnTime.text = Localization.getPhrase("game.respawn") + " (" + time.Seconds + "." + Mathf.FloorToInt(time.Milliseconds / 100f).ToString() + "s)";
                    }
                    else {
                        // Reached once the timer hits zero or less; handleRespawn allows
                        // respawning a little earlier, below 0.1.
                        this.respawnTime.text = Localization.getPhrase("game.respawn");
                        // Make text green to indicate you may respawn
                        this.deathScreen.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = new Color(0.137f, 0.486f, 0.058f);
                    }

                    // Kick player (disconnect) if she doesn't respawn for longer than 2 minutes
                    if (this.respawnTimer < -120) {
                        // With respawnWait at 4, this fires about 124 seconds after death.
                        print("Disconnected due to inactivity.");
                        Util.scheduleMessage(Localization.getPhrase("game.inactivity"));
                        PhotonNetwork.Disconnect();
                    }
                }
                break;

            case GameState.PostGame:
                // Seconds left until newGameTimer; 3.6 shows as "Game starts in 4".
                float diff = (newGameTimer - (float)PhotonNetwork.time);
                if (diff > 0) {
                    nextRoundLabel.text = "Game starts in " + Mathf.RoundToInt(diff);
                }

                if (PhotonNetwork.isMasterClient) {
                    // A newGameTimer of -10 keeps the master from leaving PostGame.
                    if (newGameTimer == -10) { return; }
                    if (diff <= 0) {
                        GameManager.instance.broadcastGameState(GameState.PreGame); // Master client says Pregame and everyone else will follow.
                    }
                }
                break;
        }
    }

    public override void setPlayerProperties(bool first) {
        // Both branches reset kills and deaths to 0 and republish level, prestige and uid; only
        // the first call runs assignTeam.
        if (first) {
            this.first = false;
            PhotonPlayer thePlayer = PhotonNetwork.player;
            Hashtable hash = new Hashtable();
            hash.Add("team", this.assignTeam());
            hash.Add("kills", 0);
            hash.Add("deaths", 0);
            hash.Add("level", Saving.getValue("level"));
            hash.Add("prestige", Saving.getValue("prestige"));
            hash.Add("uid", SocialControl.userId);
            thePlayer.SetCustomProperties(hash);
        }
        else {
            PhotonPlayer thePlayer = PhotonNetwork.player;
            Hashtable hash = new Hashtable();
            hash.Add("team", this.playerTeam);
            hash.Add("kills", 0);
            hash.Add("deaths", 0);
            hash.Add("level", Saving.getValue("level"));
            hash.Add("prestige", Saving.getValue("prestige"));
            hash.Add("uid", SocialControl.userId);
            thePlayer.SetCustomProperties(hash);
        }
    }

    /// <summary>
    /// Both always return true, with no extra rule on counting kills or deaths.
    /// </summary>
    public override bool addKill() {
        return true;
    }

    public override bool addDeath() {
        return true;
    }

    public override void spawnPlayer() {
        // Removes any previous local player before a new one is made.
        GameManager.instance.destroyLocalPlayer();
        // The master client gets a 15-second background timeout, other clients 45 seconds.
        if (!PhotonNetwork.isMasterClient) {
            PhotonNetwork.BackgroundTimeout = 45f;
        }
        else {
            PhotonNetwork.BackgroundTimeout = 15f;
        }
        // Instantiated at a fixed point, then moved to a random spawn on the next line.
        this.localPlayer = PhotonNetwork.Instantiate("Player", new Vector3(177.95f, 553.26f, 1033.43f), Quaternion.identity, 0).transform;
        this.localPlayer.position = this.getRandomSpawn();
        // The same nested head child is switched on here and kept as the local camera.
        this.localPlayer.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetChild(0).gameObject.SetActive(true);
        this.localCamera = this.localPlayer.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetChild(0);
        this.localPlayer.GetComponent<TouchControl>().enabled = true;

        // Set player skin
        if (GameManager.useCustomSkin) {
            // RPC setCustomSkin
            this.localPlayer.GetComponent<PhotonView>().RPC("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
        }
        else {
            // RPC setSkin
            this.localPlayer.GetComponent<PhotonView>().RPC("setSkin", PhotonTargets.All, Saving.getValue("character"));
        }
    }

    public override void handleDeath(Transform player, string killer, bool explosive) {
        PhotonView photonView = player.GetComponent<PhotonView>();
        WeaponControl weaponControl = player.GetComponent<WeaponControl>();

        // With the Martyrdom perk a frag grenade drops at the local player's position, aimed along
        // -up.
        if (GameManager.perk.Equals("Martyrdom")) {
            localPlayer.GetComponent<PhotonView>().RPC("dropGrenade", PhotonTargets.All, PhotonNetwork.playerName, "FragGrenade", localPlayer.position, -localPlayer.up);
        }
        weaponControl.unscope();

        // A gun kill pushes the ragdoll along the killer's facing; an explosive one pushes it up
        // and away from the equipment, e.g. equipment due east gives (0,1,0) + (-1,0,0) =
        // (-1,1,0).
        if (!explosive) {
            photonView.RPC("spawnRagdoll", PhotonTargets.All, GameManager.getPlayerTransformByName(killer).forward, Saving.getValue("character"), killer, explosive, GameManager.useCustomSkin);
        }
        else {
            photonView.RPC("spawnRagdoll", PhotonTargets.All, new Vector3(0, 1, 0) + -(localPlayer.GetComponent<WeaponControl>().equipment.position - localPlayer.position).normalized, Saving.getValue("character"), killer, explosive, GameManager.useCustomSkin);
        }

        // Runs after the ragdoll RPC, which is still sent from this PhotonView.
        PhotonNetwork.Destroy(photonView);

        GameManager.instance.deathCamera.SetActive(true);
        // The death camera starts two units above the body and follows the killer's transform.
        GameManager.instance.deathCamera.transform.position = player.position + (player.up * 2);
        GameManager.instance.deathCamera.GetComponent<DeathCamera>().target = GameManager.getPlayerTransformByName(killer);
        GameManager.gameShell.deathScreen.SetActive(true);
        GameManager.gameShell.deathScreen.transform.GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = Localization.getPhrase("game.killedby") + " " + killer;
        // Starts the countdown that tick lowers each frame.
        respawnTimer = respawnWait;

        // Grey while waiting; tick turns it green once the timer runs out.
        this.deathScreen.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = new Color(0.352f, 0.352f, 0.352f);

        // The death screen's third child is shown only to non-master clients, and only when the
        // AdColony zone is available.
        if (AdColony.IsV4VCAvailable(MyV4VC.zoneId) && !PhotonNetwork.isMasterClient) {
            this.deathScreen.transform.GetChild(2).gameObject.SetActive(true);
        }

        this.dead = true;
    }

    public override void handleRespawn() {
        // Respawns once the timer is below 0.1, clearing the death camera and screen before
        // spawnPlayer runs.
        if (dead && respawnTimer < 0.1f) {
            dead = false;
            GameManager.instance.deathCamera.SetActive(false);
            GameManager.gameShell.deathScreen.SetActive(false);
            spawnPlayer();
        }
    }
}
