/*
 * Runs a free-for-all match mode on top of GameShell and Photon: every player is put on team 1,
 * and the first to reach the kill target wins. tick() drives a PreGame → InProgress → PostGame
 * cycle, and the master client moves everyone to the next state by broadcasting it.
 * onGameStateChanged() reacts to each state by resetting the player's network properties or
 * reading the shared start time. handleDeath() starts a respawn countdown that tick() runs down,
 * and handleRespawn() spawns the player again once the countdown has nearly run out.
 */
using ExitGames.Client.Photon;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FreeForAll : GameShell
{
    /// <summary>
    /// Set true until the first PreGame; after that, later rounds keep the team already assigned
    /// instead of assigning a new one.
    /// </summary>
    private bool first = true;

    public override void init()
    {
        // hasWon() compares the highest kill count against this target.
        this.pointsToWin = 50;
        this.respawnWait = 4.0f;
    }

    public override int minimumPlayers()
    {
        return 2;
    }

    public override int gameLength()
    {
        return 300;
    }

    public override string[] scoreboardValues()
    {
        return new string [] { "Deaths", "Kills" };
    }

    public override string[] teamNames()
    {
        return new string[] { "Team 1", "Team 2" };
    }

    public override bool isTeamMode()
    {
        return false;
    }

    public override void setTime()
    {
        Hashtable props = PhotonNetwork.room.customProperties;

        // The cast unboxes the room property, so "start" must be stored as a boxed float or this
        // throws.
        this.gameStart = (float)props["start"];
        // Start remaining time above gameLength(), which is 300.
        this.lastTimeRemaining = 1000.0f;
    }

    public override int assignTeam()
    {
        // Every player gets team 1, so there is no team split in this mode.
        int team = 1;

        this.playerTeam = team;

        return team;
    }

    public override int winningTeam()
    {
        return 1;
    }

    public override void newGame()
    {

    }

    public override void gameOver()
    {

    }

    public override bool hasWon()
    {
        return Scoreboard.getHighestKills() >= this.pointsToWin;
    }

    public override void onGameStateChanged(GameState state)
    {
        switch(state)
        {
            case GameState.PreGame:
                // Uses the flag's value before it is cleared, so only the first PreGame calls
                // assignTeam().
                setPlayerProperties(this.first);
                this.first = false;
                break;
            case GameState.InProgress:
                setTime();
                GameManager.setGameMessage(String.Empty);
                break;
        }
    }

    public override void tick()
    {
        switch(GameManager.getGameState())
        {
            case GameState.PreGame:

                if(PhotonNetwork.isMasterClient)
                {
                    // With minimumPlayers() at 2, the master starts the round as soon as a second
                    // player is in the room.
                    if (PhotonNetwork.playerList.Length >= this.minimumPlayers())
                    {
                        // Ends the round at network time plus 300 seconds; setFirstStart() must
                        // follow before the state is broadcast.
                        this.setTime((float)PhotonNetwork.time + this.gameLength());
                        this.setFirstStart();

                        GameManager.instance.broadcastGameState(GameState.InProgress);
                    }
                }
                break;

            case GameState.InProgress:

                // dead is set by handleDeath(), so this countdown only runs while the death screen
                // is up.
                if (this.dead)
                {
                    this.respawnTimer -= Time.deltaTime;

                    if (this.respawnTimer > 0.0f)
                    {
                        TimeSpan ts = TimeSpan.FromSeconds(this.respawnTimer);
                        // For respawnTimer 2.37, ts.Seconds is 2 and 370 ms / 100 floors to 3,
                        // which shows "(2.3s)".
                        this.respawnTime.text = Localization.getPhrase("game.respawn") + " (" + ts.Seconds + "." + Mathf.FloorToInt(ts.Milliseconds / 100f).ToString() + "s)";
                    }
                    else
                    {
                        this.respawnTime.text = Localization.getPhrase("game.respawn");
                        // Turns the death-screen panel green to show respawn is ready;
                        // handleDeath() sets it grey.
                        this.deathScreen.transform.GetChild(0).GetComponent<Image>().color = new Color(35f / 255, 124f / 255, 15f / 255, 1);
                    }

                    // The timer keeps falling after zero, so this fires 120 seconds after respawn
                    // became possible if handleRespawn() never ran.
                    if(this.respawnTimer < -120f)
                    {
                        // We were probably disconnected...
                        print("Disconnected due to inactivity.");
                        Util.scheduleMessage(Localization.getPhrase("game.inactivity"));
                        PhotonNetwork.Disconnect();
                    }
                }
                break;

            case GameState.PostGame:

                // After reset() sets newGameTimer to -10, this is negative, so the label below is
                // not updated.
                float nextRoundTimer = this.newGameTimer - (float)PhotonNetwork.time;

                if (nextRoundTimer > 0.0f)
                {
                    this.nextRoundLabel.text = "Game starts in " + Mathf.RoundToInt(nextRoundTimer);
                }

                if (PhotonNetwork.isMasterClient)
                {
                    // -10 is the value reset() leaves, meaning no next round has been scheduled,
                    // so the master does not broadcast.
                    if(this.newGameTimer == -10.0f)
                    {
                        return;
                    }

                    if(nextRoundTimer <= 0.0f)
                    {
                        GameManager.instance.broadcastGameState(GameState.PreGame);
                    }
                }
                break;
        }
    }

    public override void setPlayerProperties(bool first)
    {
        // Both branches reset kills and deaths to 0; they differ only in whether the team is newly
        // assigned or reused.
        if(first)
        {
            PhotonPlayer player = PhotonNetwork.player;
            Hashtable props = new Hashtable
                    {
                        { "team", this.assignTeam() },
                        { "kills", 0 },
                        { "deaths", 0 },
                        { "level", Saving.getValue("level") },
                        { "prestige", Saving.getValue("prestige") },
                        { "uid", SocialControl.userId }
                    };

            player.SetCustomProperties(props);
        }
        else
        {
            PhotonPlayer player = PhotonNetwork.player;
            Hashtable props = new Hashtable
                    {
                        { "team", this.playerTeam },
                        { "kills", 0 },
                        { "deaths", 0 },
                        { "level", Saving.getValue("level") },
                        { "prestige", Saving.getValue("prestige") },
                        { "uid", SocialControl.userId }
                    };

            player.SetCustomProperties(props);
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

    public override void spawnPlayer()
    {
        GameManager.instance.destroyLocalPlayer();

        if(!PhotonNetwork.isMasterClient)
        {
            // Non-master clients are given a longer background timeout than the master, which uses
            // 15 seconds.
            PhotonNetwork.BackgroundTimeout = 45f;
        }
        else
        {
            PhotonNetwork.BackgroundTimeout = 15f;
        }

        // Instantiates at a fixed point, then moves the player at once to a random spawn.
        this.localPlayer = PhotonNetwork.Instantiate("Player", new Vector3(177.95f, 553.26f, 1033.43f), Quaternion.identity, 0).transform;
        this.localPlayer.position = this.getRandomSpawn();

        // This child path depends on the Player prefab's hierarchy; renaming or reordering its
        // children breaks both this line and the camera lookup.
        this.localPlayer.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetChild(0).gameObject.SetActive(true);
        this.localCamera = this.localPlayer.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetChild(0);
        this.localPlayer.GetComponent<TouchControl>().enabled = true;

        if (GameManager.useCustomSkin)
        {
            // Sent to all clients so every copy of this player shows the same skin.
            this.localPlayer.GetComponent<PhotonView>().RPC("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
        }
        else
        {
            this.localPlayer.GetComponent<PhotonView>().RPC("setSkin", PhotonTargets.All, Saving.getValue("character"));
        }
    }

    public override void handleDeath(Transform player, string killer, bool explosive)
    {
        PhotonView view = player.GetComponent<PhotonView>();
        WeaponControl wc = player.GetComponent<WeaponControl>();

        if(GameManager.perk.Equals("Martyrdom"))
        {
            // Drops a frag grenade from the local player's position, pointing down along its up
            // axis.
            this.localPlayer.GetComponent<PhotonView>().RPC("dropGrenade", PhotonTargets.All, PhotonNetwork.playerName, "FragGrenade", this.localPlayer.position, -this.localPlayer.up);
        }

        wc.unscope(); // clear scope image

        if (!explosive)
        {
            // A ragdoll from a non-explosive kill is pushed along the killer's facing direction.
            view.RPC("spawnRagdoll", PhotonTargets.All, GameManager.getPlayerTransformByName(killer).forward, Saving.getValue("character"), killer, explosive, GameManager.useCustomSkin);
        }
        else
        {
            // For explosive kills, the push is upward plus away from the equipment, or along the
            // killer's forward when there is no equipment.
            view.RPC("spawnRagdoll", PhotonTargets.All, wc.equipment == null ? Vector3.up + GameManager.getPlayerTransformByName(killer).forward : Vector3.up + -((wc.equipment.position - this.localPlayer.position).normalized),
                                                                      Saving.getValue("character"), killer, explosive, GameManager.useCustomSkin);
        }

        // Destroy the player
        PhotonNetwork.Destroy(view);

        GameManager.instance.deathCamera.SetActive(true);
        // Places the death camera two units above the body along the body's up axis, aimed at the
        // killer.
        GameManager.instance.deathCamera.transform.position = player.position + (player.up * 2);
        GameManager.instance.deathCamera.GetComponent<DeathCamera>().target = GameManager.getPlayerTransformByName(killer);

        GameManager.gameShell.deathScreen.SetActive(true);
        GameManager.gameShell.deathScreen.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = Localization.getPhrase("game.killedby") + " " + killer;

        // Starts the countdown that tick() decreases each frame.
        this.respawnTimer = respawnWait;
       
        this.deathScreen.transform.GetChild(0).GetComponent<Image>().color = new Color(90/255f, 90/255f, 90/255f, 1);

        // This extra death-screen element is shown only to non-master clients, and only when the
        // AdColony V4VC zone is available.
        if (AdColony.IsV4VCAvailable(MyV4VC.zoneId) && !PhotonNetwork.isMasterClient)
        {
            this.deathScreen.transform.GetChild(2).gameObject.SetActive(true);
        }

        this.dead = true;
    }

    public override void handleRespawn()
    {
        // The 0.1 threshold lets the respawn happen just before the timer reaches zero.
        if (this.dead && this.respawnTimer < 0.1f)
        {
            this.dead = false;

            GameManager.instance.deathCamera.SetActive(false);
            GameManager.gameShell.deathScreen.SetActive(false);

            // spawnPlayer() destroys any previous local player before creating a new one.
            this.spawnPlayer();
        }
    }
}
