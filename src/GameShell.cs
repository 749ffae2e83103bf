/*
 * Abstract base MonoBehaviour for a game mode: subclasses fill in the abstract hooks for teams,
 * scoring, win checks, spawning and death, while this part wires the HUD and the shared round
 * timing. Start looks up UI objects by name, hides panels and attaches button listeners, and sets
 * ready only at its end. Update calls tick every frame and, outside survival mode, counts down
 * from gameStart against PhotonNetwork.time, letting the master client end the round. Team, level
 * and user id are published as player custom properties, and start times as room custom
 * properties.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System;

public abstract partial class GameShell : MonoBehaviour
{
    #region fields

    //define base!
    public abstract void init();
    public abstract int minimumPlayers();
    public abstract int gameLength();

    public abstract string[] scoreboardValues();
    public abstract string[] teamNames();
    public abstract bool isTeamMode();

    public abstract void setTime();
    public abstract int assignTeam();
    public abstract int winningTeam();

    public abstract void newGame();
    public abstract void gameOver();
    public abstract bool hasWon();
    public abstract void onGameStateChanged(GameState state);
    public abstract void tick();

    public abstract void setPlayerProperties(bool first);

    public abstract bool addKill();
    public abstract bool addDeath();

    public abstract void spawnPlayer();

    public abstract void handleDeath(Transform player, string killer, bool explosive);
    public abstract void handleRespawn();

    public string name = string.Empty;
    public bool inProgress = true;
    public bool dead = false;

    /// <summary>
    /// Start sets lastTimeRemaining to timeRemaining - 1, and Update redraws the clock only once
    /// timeRemaining drops to or below it, so the label changes about once a second: at 299.4 it
    /// draws "04:59" and the next redraw waits for 298.4.
    /// </summary>
    public float timeRemaining = 300;
    public float lastTimeRemaining = 301;
    private bool enoughPlayers = true;

    private Text timeLeftLabel;
    public Text nextRoundLabel;
    public bool gameReady = false;

    /// <summary>
    /// Filled by Start with Slot1 to Slot4 at indexes 0 to 3.
    /// </summary>
    public GameObject[] slots = new GameObject[4];
    private GameObject interactiveHUD;
    public GameObject scoreboard;
    public GameObject scope, scope2, crosshair, deathScreen, gameOverUI;
    public GameObject scopeBtn, xpPopupObj;
    public Text respawnTime, xpPopUp, pickupText, xpText;
    public Image rankIcon, rankBar;
    public Text testText, alertText;
    public GameObject scorePopup, headshotPopup, gameOverSurvival;
    GameObject redTeamScore, blueTeamScore;
    public Transform localPlayer, localCamera, idleCamera;
    
    public int redTeamPoints = 0, blueTeamPoints = 0;
    public int pointsToWin;

    public int playerTeam = -1;
    public float respawnTimer = 0;
    public int tempXP = 0;

    public float respawnWait = 4;
    /// <summary>
    /// Network time when the next round starts. With the default of -10 the gap in joinGame is
    /// negative for any non-negative network time, so joinGame loads at once.
    /// </summary>
    public float newGameTimer = -10;
    public float newGameWait = 15;
    /// <summary>
    /// Used by Update and getTimeRemaining as the network time the round ends at. While it is 0 or
    /// less the countdown is skipped.
    /// </summary>
    public double gameStart = 0;

    public bool ended = false;
    public bool started = false;
    public bool lastHeadshot = false;
    public bool ready = false;
    public PhotonView photonView;

    #endregion

    #region start

    private void Start()
    {
        // RemoveAllListeners drops runtime listeners from every active Button, so each button runs
        // only what this Start attaches below.
        foreach (Button b in FindObjectsOfType<Button>())
        {
            b.onClick.RemoveAllListeners();
        }


        // GameObject.Find only returns active objects, so every panel is looked up and stored
        // before it is deactivated. Reordering these lines would make later lookups return null.
        timeLeftLabel = GameObject.Find("TimeLeft").GetComponent<Text>();
        tempXP = 0;
        nextRoundLabel = GameObject.Find("NextRound").GetComponent<Text>();
        gameOverUI = GameObject.Find("GameOver");
        gameOverUI.SetActive(false);
        gameOverSurvival = GameObject.Find("GameOverSurvival");
        gameOverSurvival.SetActive(false);
        scoreboard = GameObject.Find("Scoreboard2");
        scoreboard.SetActive(false);
        GameObject.Find("RespawnBtn2").GetComponent<Button>().onClick.AddListener(() => handleRespawn());        
        alertText = GameObject.Find("AlertText").GetComponent<Text>();

        //set player settings
        GameObject.Find("Sensitivity").GetComponent<Slider>().value = PlayerPrefs.GetFloat("sensitivity");
        // The saved quality value goes through int.Parse, which throws if the stored string is not
        // an integer.
        GameObject.Find("Quality").GetComponent<Dropdown>().value = int.Parse(Saving.getValue("quality"));
        GameObject.Find("SettingsMenu").SetActive(false);

        //close menu
        GameObject.Find("Menu").SetActive(false);

        deathScreen = GameObject.Find("DeathScreen");
        // The respawn countdown text is the first child of DeathScreen's first child.
        respawnTime = deathScreen.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        deathScreen.SetActive(false);

        //equipment
        scope = GameObject.Find("Scope");
        scope.SetActive(false);

        scope2 = GameObject.Find("Scope2");
        scope2.SetActive(false);

        //setup scoreboard
        GameObject.Find("ScoreBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            // In survival mode the scoreboard button does nothing.
            if (GameManager.survivalMode) return;

            // When the round is not in progress a click always shows and refreshes the board and
            // never hides it.
            if (scoreboard.activeSelf && inProgress)
            {
                scoreboard.SetActive(false);
            }
            else
            {
                scoreboard.SetActive(true);
                Scoreboard.refresh();
            }
        }); //clicked button

        //setup chat
        GameObject.Find("SendBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            // The chat line goes out as "<name> text" through an RPC on the local player's own
            // PhotonView to all clients.
            localPlayer.GetComponent<PhotonView>().RPC("sendMessage", PhotonTargets.All, "<" + PhotonNetwork.playerName + "> " + GameObject.Find("ChatInput").GetComponent<InputField>().text);
            GameObject.Find("ChatInput").GetComponent<InputField>().text = string.Empty;
            // After sending, the input is cleared and its parent object hidden.
            GameObject.Find("ChatInput").transform.parent.gameObject.SetActive(false);
        });
        GameObject.Find("SendWindow").SetActive(false);

        //specific input
        scopeBtn = GameObject.Find("ScopeBtn");
        scopeBtn.GetComponent<Button>().onClick.AddListener(() => { if (localPlayer != null) localPlayer.GetComponent<WeaponControl>().scope(); });

        //popup texts
        scorePopup = GameObject.Find("ScoreText");
        headshotPopup = GameObject.Find("HeadshotText");

        //setup slots
        for (int x = 0; x < 4; x++)
        {
            slots[x] = GameObject.Find("Slot" + (x + 1));
        }
        GameObject.Find("Slot1").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (localPlayer != null)
            {
                // An infected player in Infected mode cannot switch weapons, and the same check
                // repeats in each slot handler.
                if (this is Infected)
                {
                    Infected i = (Infected)this;
                    if (i.infected)
                    {
                        //cannot switch weapons as the infected
                        return;
                    }
                }
                // Each slot button sends switchWeapon with its zero-based index, here 0, to every
                // client.
                localPlayer.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 0);
            }
        });
        GameObject.Find("Slot2").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (localPlayer != null)
            {
                if (this is Infected)
                {
                    Infected i = (Infected)this;
                    if (i.infected)
                    {
                        //cannot switch weapons as the infected
                        return;
                    }
                }
                localPlayer.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 1);
            }
        });
        GameObject.Find("Slot3").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (localPlayer != null)
            {
                if (this is Infected)
                {
                    Infected i = (Infected)this;
                    if (i.infected)
                    {
                        //cannot switch weapons as the infected
                        return;
                    }
                }
                localPlayer.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 2);
            }
        });
        GameObject.Find("Slot4").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (localPlayer != null)
            {
                if (this is Infected)
                {
                    Infected i = (Infected)this;
                    if (i.infected)
                    {
                        //cannot switch weapons as the infected
                        return;
                    }
                }
                // Slot 4 switches only while equipmentAmmo is above zero.
                if (localPlayer.GetComponent<WeaponControl>().equipmentAmmo > 0)
                {
                    localPlayer.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 3);
                }
            }
        });
        GameObject.Find("ReloadBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (localPlayer != null)
            {
                localPlayer.GetComponent<WeaponControl>().reload();
            }
        });

        // With the default 300 this gives 299, so the first Update in progress redraws the clock.
        lastTimeRemaining = timeRemaining - 1;

        // photonView is cached for endGame, and ready is set last, after all the lookups have
        // succeeded.
        photonView = GetComponent<PhotonView>();
        ready = true;
        Debug.LogWarning("GAME SHELL READY");
    }

    //pause menu settings, read back by Start
    public void setSensitivity(float value)
    {
        // The value is saved and applied at once to the live player's TouchControl if one exists.
        PlayerPrefs.SetFloat("sensitivity", value);
        if (localPlayer != null)
            localPlayer.GetComponent<TouchControl>().sensitivity = value;
    }

    public void setQuality(int value)
    {
        // Quality is stored as a string, which Start later parses back with int.Parse, and is
        // written out right away.
        Saving.setValue("quality", "" + value);
        Saving.saveGame(false);
    }

    #endregion

    #region update

    private void Update()
    {
        // tick runs every frame even in survival mode, while the timer logic below is skipped.
        tick();
        if (GameManager.survivalMode) return;

        switch (GameManager.getGameState())
        {
            case GameState.InProgress:
                if (gameStart > 0)
                {
                    // PhotonNetwork.time is the shared network clock, so every client works out
                    // the same remaining time.
                    timeRemaining = (float)gameStart - (float)PhotonNetwork.time;
                    if (timeRemaining > 0)
                    {
                        if (timeRemaining <= lastTimeRemaining)
                        {
                            // For 125.7 seconds, minutes is 2 and seconds is (int)5.7 = 5, giving
                            // "02:05".
                            float minutes = Mathf.Floor(timeRemaining / 60);
                            float seconds = (int)(timeRemaining % 60);
                            timeLeftLabel.text = minutes.ToString("00") + ":" + seconds.ToString("00");
                            lastTimeRemaining = timeRemaining - 1;
                        }
                    }
                    else if (PhotonNetwork.isMasterClient)
                    {
                        // Only the master client ends the round, and endGame checks that and the
                        // InProgress state again.
                        endGame();
                    }
                }
                break;
            case GameState.PostGame:
                // For 4.6 seconds left, the label reads "Game starts in 5". Once the gap reaches
                // zero the label is no longer updated.
                float untilNextRound = newGameTimer - (float)PhotonNetwork.time;
                if (untilNextRound > 0)
                {
                    nextRoundLabel.text = "Game starts in " + Mathf.RoundToInt(untilNextRound);
                }
                break;
        }
    }

    #endregion

    #region network
    public void setTeam(int team)
    {
        PhotonPlayer you = PhotonNetwork.player;
        Hashtable props = you.customProperties;
        // Writing the team into the player's custom properties lets other clients read it. The
        // name tag RPC is sent only if a local player object exists.
        props["team"] = team;
        you.SetCustomProperties(props);
        this.playerTeam = team;

        if (localPlayer != null)
            localPlayer.GetComponent<PhotonView>().RPC("setNameTag", PhotonTargets.All, PhotonNetwork.player.name, playerTeam);
    }

    #region time

    public float getElapsedTime()
    {
        Hashtable props = PhotonNetwork.room.customProperties;
        Debug.LogWarning("ROOM PROPS NULL " + (props == null));
        // Needs the room property "fstart" to have been written by setFirstStart.
        return (float)PhotonNetwork.time - (float)props["fstart"];
    }

    public void setTime(float time)
    {
        Hashtable props = PhotonNetwork.room.customProperties;
        // Writes the room property "start" and does not change gameStart.
        props["start"] = time;
        PhotonNetwork.room.SetCustomProperties(props);
    }

    public void setFirstStart()
    {
        Hashtable props = PhotonNetwork.room.customProperties;
        props["fstart"] = (float)PhotonNetwork.time;
        PhotonNetwork.room.SetCustomProperties(props);
    }

    #endregion

    public void endGame()
    {
        if (PhotonNetwork.isMasterClient && GameManager.getGameState() == GameState.InProgress)
        {
            // All clients get the endGame RPC with the winning team. SendOutgoingCommands flushes
            // it now instead of waiting for the next send cycle.
            photonView.RPC("endGame", PhotonTargets.All, winningTeam());
            PhotonNetwork.SendOutgoingCommands();

            Debug.LogWarning("End game");
        }
    }

    public void joinGame()
    {
        // Rejoining loads the game only while the next round is less than a second away (or none is
        // pending), and reopens the room to matchmaking.
        if (newGameTimer - (float)PhotonNetwork.time < 1)
        {
            inProgress = true;
            GameManager.instance.loadGame();
            PhotonNetwork.room.open = true;
            PhotonNetwork.room.visible = true;
        }
    }

    public double getTimeRemaining()
    {
        // Same subtraction as Update: it is positive while the round still has time left.
        return (float)gameStart - (float)PhotonNetwork.time;
    }

    public void refreshXP()
    {
        // When Ranking.checkLevel returns true, this levels up: tempXP resets, the popup plays,
        // the new level is published, and a backup is flagged.
        if (Ranking.checkLevel())
        {
            tempXP = 0;

            //Update popup
            GameObject popup = GameObject.Find("RankPopup");
            popup.GetComponent<Animator>().SetTrigger("show");
            popup.GetComponent<AudioSource>().Play();
            // In the popup, child 1 holds the rank icon and child 2 the rank text.
            popup.transform.GetChild(1).GetComponent<Image>().sprite = Ranking.getRankIcon(Saving.getValue("prestige"), Saving.getValue("level"));
            popup.transform.GetChild(2).GetComponent<Text>().text = "Rank " + Saving.getValue("level");

            PhotonPlayer you = PhotonNetwork.player;
            Hashtable props = you.customProperties;
            props["level"] = Saving.getValue("level");
            you.SetCustomProperties(props);

            SocialControl.needsBackup = true;
        }
    }

    public void setUserID()
    {
        // The user id is published only for a signed-in user.
        if (!SocialControl.signedIn) return;
        PhotonPlayer you = PhotonNetwork.player;
        Hashtable props = you.customProperties;
        props["uid"] = SocialControl.userId;
        you.SetCustomProperties(props);

    }
    #endregion

    #region other

    public void addXp(int xp)
    {
        // XP builds up in tempXP until a level-up in refreshXP resets it to zero.
        tempXP += xp;
        refreshXP();
    }

    public void updateScoreBars()
    {
        if (GameManager.survivalMode) return;

        // A win during the round ends it early, but endGame acts only on the master client.
        if (hasWon() && GameManager.getGameState() == GameState.InProgress)
        {
            endGame();
        }
    }

    public void resetScoreBars()
    {
        // With 3 local kills and pointsToWin 25 this shows "Kills: 3/25".
        Util.getText("KillsText").text = "Kills: " + Scoreboard.getLocalKills() + "/" + GameManager.gameShell.pointsToWin;
    }

    public Vector3 getRandomSpawn()
    {
        GameObject[] spawns = GameObject.FindGameObjectsWithTag("Spawn");
        // The integer Random.Range excludes its maximum, so any spawn can be chosen, but at least
        // one object tagged "Spawn" must exist.
        GameObject random = spawns[UnityEngine.Random.Range(0, spawns.Length)];
        return random.transform.position;
    }

    #endregion
}
