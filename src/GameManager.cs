/*
 * Runs a networked match. On start, the owning client picks a game-mode component from the static
 * mode name and attaches it as the shared gameShell. It then publishes player and room properties
 * and preloads an interstitial ad. State changes all pass through updateGameState, which is called
 * locally, on other clients through broadcastGameState's RPC, or by the master client's Update
 * when it moves from None to PreGame. If the shell is not ready yet, the state is stored and
 * replayed from Update. endGame shows results, awards coins, XP and sometimes a case, saves, and
 * then moves to PostGame.
 */
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using System.Collections;
using System.Linq;
using GoogleMobileAds.Api;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Static, so a value set before this scene loads is what Start reads; the switch in Start
    /// accepts both the lowercase id and the display-name form of each mode.
    /// </summary>
    public static string gameMode = "teamdeathmatch";
    /// <summary>
    /// When true, Start attaches WaveSurvival and ignores gameMode entirely.
    /// </summary>
    public static bool survivalMode;
    // Game Manager instance, this is static
    public static GameManager instance;
    /// <summary>
    /// The active mode component; most methods here call into it without checking for null.
    /// </summary>
    public static GameShell gameShell;
    public string roomName = string.Empty;
    public string nextMap = string.Empty;
    // The current state
    public GameState gameState = GameState.None;
    /// <summary>
    /// updateGameState copies gameState here before overwriting it, so it always holds the state
    /// that was replaced.
    /// </summary>
    public GameState lastState = GameState.None;
    // Whether this client is ready for spawning
    public static bool readyToSpawn = true;
    
    public static Crosshair crosshair;
    public static FireButton fireButton;
    public bool devMode = false;

    // Other objects
    public GameObject deathCamera;
    public GameObject[] maps;
    public GameObject currentMap;
    // Perk
    public static string perk = string.Empty;
    /// <summary>
    /// Counts cases won this session; wonCase uses the value before incrementing as the slot index
    /// for layout.
    /// </summary>
    public static int cases = 0;
    /// <summary>
    /// Set true in Start only when the saved perk is "Hollow Points"; nothing here sets it back to
    /// false.
    /// </summary>
    public static bool hollow;
    public static bool useCustomSkin;
    public static CustomSkin customSkin;

    public PhotonView photonView;

    // We need those to verify the game state is correct
    public bool wasNotReady = false;


    public InterstitialAd popup;
    public AdRequest popupRequest;

    public Transform gameMessage;
    private float x;

    /// <summary>
    /// Caches the PhotonView before any Start method runs; Start fetches it again.
    /// </summary>
    void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        // Runs on every client, before the ownership check, so the static crosshair is set even by
        // copies this client does not own.
        crosshair = GameObject.Find("Scripts").GetComponent<Crosshair>();
        // Everything below runs only on the client that owns this PhotonView, so only there are
        // instance, gameShell and the UI references assigned.
        if (!photonView.isMine)
        {
            return;
        }
        useCustomSkin = Saving.getValue("useCustomSkin").Equals("true");
        if (useCustomSkin)
        {
            customSkin = SkinCreator.getCustomSkin(Saving.getValue("character"));
        }
        // Non-master clients get a 45 s background timeout and the master gets 15 s; endGame later
        // sets 15 s for everyone.
        if (!PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.BackgroundTimeout = 45.0f;
        }
        else
        {
            PhotonNetwork.BackgroundTimeout = 15.0f;
        }
        PhotonNetwork.MaxResendsBeforeDisconnect = 20;
        print("Send rate: " + PhotonNetwork.sendRate);
        print("Send rate serialize: " + PhotonNetwork.sendRateOnSerialize);
        EventManager.init();
        fireButton = GameObject.Find("FireBtn").GetComponent<FireButton>();
        deathCamera = GameObject.Find("DeathCamera");
        gameMessage = GameObject.Find("GameMessage").transform;
        gameMessage.gameObject.SetActive(false);
        instance = this;
        if (survivalMode)
        {
            gameObject.AddComponent<WaveSurvival>();
            gameShell = GetComponent<WaveSurvival>();
            gameShell.init();
        }
        else
        {
            print(gameMode);
            // gameMode must match one of these six strings; otherwise gameShell keeps its previous
            // value when init is called below.
            switch (gameMode)
            {
                case "freeforall":
                case "Free For All":
                    gameObject.AddComponent<FreeForAll>();
                    gameShell = GetComponent<FreeForAll>();
                    break;
                case "teamdeathmatch":
                case "Team Deathmatch":
                    gameObject.AddComponent<TeamDeathmatch>();
                    gameShell = GetComponent<TeamDeathmatch>();
                    break;
                    case "infected":
                case "Infected":
                    gameObject.AddComponent<Infected>();
                    gameShell = GetComponent<Infected>();
                    break;
            }
            gameShell.init();
            if (PhotonNetwork.isMasterClient)
            {
				gameShell.setPlayerProperties(true);
                // The master seeds the team score keys t1s and t2s with 0. Hashtable.Add rejects
                // duplicate keys, so these keys must not already be in the room properties.
                ExitGames.Client.Photon.Hashtable list = PhotonNetwork.room.customProperties;
                list.Add("t1s", 0);
                list.Add("t2s", 0);
                PhotonNetwork.room.SetCustomProperties(list, null, false);
                print("master client");
            }
            else
            {
                gameShell.setPlayerProperties(true);
            }
        }
        // The message stays visible until setGameMessage is called with an empty string.
        setGameMessage("Connecting...");
        popup = new InterstitialAd("ca-app-pub-0000000000000000/0000000000");
        popupRequest = new AdRequest.Builder()
            .SetGender(Gender.Male)
			.AddKeyword("Minecraft")
			.AddKeyword("Game")
			.Build();
        popup.LoadAd(popupRequest);
        perk = Saving.getValue("perk");
        if (perk.Equals("Hollow Points"))
        {
            hollow = true;
        }
        x = Screen.width / 2 - 100;
        // Message processing is turned on after setup, so incoming messages such as
        // updateGameState RPCs are handled only once gameShell and the UI references exist.
        PhotonNetwork.isMessageQueueRunning = true;
    }

    void Update()
    {
        if (!isMine())
        {
            return;
        }
        // Replays a state that arrived while the shell was not ready, with the same value, so the
        // state-change handlers run exactly once for it.
        if (wasNotReady)
        {
            if (gameShell.ready)
            {
                Debug.LogWarning("IS NOW READY");
                
                updateGameState((int)gameState);
                wasNotReady = false;
            }
        }
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        // The master starts the first PreGame only after PhotonNetwork.time is non-zero. The call
        // is local, not broadcast.
        if (gameState == GameState.None && PhotonNetwork.time != 0)
        {
            updateGameState((int)GameState.PreGame);
            return;
        }
    }
    
    /// <summary>
    /// PreGame and InProgress do the same reset: they hide end-of-game UI, destroy and respawn the
    /// local player, and mark the shell in progress. PreGame also shows a waiting message when
    /// there are fewer players than minimumPlayers. PostGame schedules the next game, e.g. time
    /// 1000.5 with newGameWait 10 gives newGameTimer 1010.5.
    /// </summary>
    public void onGameStateChanged (GameState state)
    {
        Debug.LogWarning("ON STATE CHANGED " + state);
        switch (state)
        {
            case GameState.PreGame:
                gameShell.gameOverUI.SetActive(false);
                // Only when the scoreboard is showing are its DoNotDelete rows hidden again before
                // the scoreboard itself is hidden.
                if (gameShell.scoreboard.activeSelf) { showEndGameUI(false); }
                gameShell.scoreboard.SetActive(false);
                if (deathCamera == null)
                {
                    deathCamera = GameObject.Find("DeathCamera");
                }
                deathCamera.SetActive(false);
                gameShell.deathScreen.SetActive(false);
                // The old player is destroyed before spawning, so the client keeps a single local
                // player.
                destroyLocalPlayer();
                gameShell.spawnPlayer();
                gameShell.newGameTimer = -10f;
                gameShell.inProgress = true;
                if (PhotonNetwork.playerList.Length < gameShell.minimumPlayers())
                {
                    setGameMessage("Waiting for players...");
                }
                break;
            case GameState.InProgress:
                gameShell.gameOverUI.SetActive(false);
                if (gameShell.scoreboard.activeSelf) { showEndGameUI(false); }
                gameShell.scoreboard.SetActive(false);
                if (deathCamera == null)
                {
                    deathCamera = GameObject.Find("DeathCamera");
                }
                deathCamera.SetActive(false);
                gameShell.deathScreen.SetActive(false);
                destroyLocalPlayer();
                gameShell.spawnPlayer();
                gameShell.newGameTimer = -10f;
                gameShell.inProgress = true;
                break;
            case GameState.PostGame:
                gameShell.newGameTimer = (float)PhotonNetwork.time + gameShell.newGameWait;
                break;
        }
    }

    public static GameState getGameState()
    {
        return GameManager.instance.gameState;
    }

    // Whether this gameobject is ours
    public bool isMine()
    {
        if (GetComponent<PhotonView>() == null)
        {
            return false;
        }
        return GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName);
    }

    // Destroy local player
    public void destroyLocalPlayer()
    {
        // Returns quietly when there is no shell, no local player, or no PhotonView on that
        // player.
        if (gameShell == null)
        {
            return;
        }
        if(gameShell.localPlayer == null)
        {
            return;
        }
        if (gameShell.localPlayer.GetComponent<PhotonView>() != null)
        {
            PhotonNetwork.Destroy(gameShell.localPlayer.GetComponent<PhotonView>());
        }
    }

    // Methods
    public void broadcastGameState(GameState state)
    {
        print("BROADCAST " + state);
        // The RPC goes to Others and the state is then applied locally, so every client, including
        // the sender, runs updateGameState once.
        photonView.RPC("updateGameState", PhotonTargets.Others, (int)state);
        updateGameState((int)state);
    }

    public void callEvent(string key)
    {
        EventManager.call(key);
    }

    // This is called when the Game State is updated
    public void updateGameState(int state)
    {
        // The new state is recorded even when the shell is not ready, so Update can replay it
        // later through wasNotReady.
        if (!gameShell.ready)
        {
            instance.lastState = instance.gameState;
            instance.gameState = (GameState)state;
            Debug.LogWarning("WAS NOT READY");
            wasNotReady = true;
            return;
        }
        instance.lastState = instance.gameState;
        instance.gameState = (GameState)state;
        onGameStateChanged((GameState)state);
        if (gameShell != null)
        {
            gameShell.onGameStateChanged((GameState)state);
        }
    }

    public void verifyGameState(int state)
    {
        // Applies the state only when it differs, so repeated checks with the current value do not
        // re-run the respawn logic.
        if (state != (int)gameState) { updateGameState(state); }
    }

    public static void setGameMessage(string message)
    {
        instance.gameMessage.GetComponent<Text>().text = message;
        // An empty string hides the message object; any other text shows it.
        if (message.Equals(string.Empty))
        {
            instance.gameMessage.gameObject.SetActive(false);
        }
        else
        {
            instance.gameMessage.gameObject.SetActive(true);
        }
    }

    public void wonCase (string player)
    {
        int slot = cases;
        cases++;
        GameObject parent = GameObject.Find("CaseContent");
        // Each slot sits 105 units below the previous one: slot 0 at y -8, slot 2 at y -218.
        Transform slotTransform = ((GameObject)Instantiate(Resources.Load("CaseSlot"), new Vector3(2.5f, -8 + (-105 * slot), 0), new Quaternion(0, 0, 0, 0))).transform;
        slotTransform.SetParent(parent.transform, false);
        slotTransform.GetComponent<RectTransform>().anchoredPosition = (new Vector3(2.5f, -8 + (-105 * slot), 0));
        slotTransform.GetChild(0).GetChild(0).GetComponent<Text>().text = player;
        // The content grows with each case, e.g. slot 2 gives height 2*105+125 = 335 and anchored
        // y -210+125 = -85.
        parent.GetComponent<RectTransform>().sizeDelta = (new Vector3(110, (slot * 105) + 125));
        parent.GetComponent<RectTransform>().anchoredPosition = (new Vector3(0, -(slot * 105) + 125, 0));
    }

    /// <summary>
    /// Shows or hides the scoreboard children tagged DoNotDelete. When showing, it also destroys
    /// every entry under the first child of the "Cases" row. It does nothing if ScoreboardContent
    /// is not found.
    /// </summary>
    public void showEndGameUI (bool value)
    {
        GameObject cont = GameObject.Find("ScoreboardContent");
        if (cont == null)
        {
            return;
        }
        for (int i = 0; i < cont.transform.childCount; i++)
        {
            if (i < cont.transform.childCount)
            {
                if (cont.transform.GetChild(i) != null)
                {
                    if(cont.transform.GetChild(i).tag.Equals("DoNotDelete"))
                    {
                        cont.transform.GetChild(i).gameObject.SetActive(value);
                    }
                    if (value == true)
                    {
                        if (cont.transform.GetChild(i).name.Equals("Cases"))
                        {
                            Transform caseList = cont.transform.GetChild(i).GetChild(0);
                            for (int f = 0; f < caseList.childCount; f++)
                            {
                                Destroy(caseList.GetChild(f).gameObject);
                            }
                        }
                        continue;
                    }
                } 
            }
        }
    }

    public void endGame (int winner)
    {
        PhotonNetwork.BackgroundTimeout = 15.0f;
        gameShell.scoreboard.SetActive(true);
        // The scoreboard is refreshed before the most-kills, most-deaths and KDR names are read
        // from it below.
        Scoreboard.refresh();
        gameShell.gameOverUI.SetActive(true);
        showEndGameUI(true);
        gameShell.inProgress = false;
        bool localWin = false;
        if (gameShell.isTeamMode())
        {
            if (winner == gameShell.playerTeam)
            {
                localWin = true;
            }
            // winner is a 1-based team number, so winner 2 reads teamNames()[1].
            Util.getText("Winner").text = gameShell.teamNames()[winner - 1] + " " + Localization.getPhrase("game.wins");
        }
        else
        {
            Util.getText("Winner").text = Scoreboard.getMostKillsPlayer() + " wins!";
        }
        Util.getText("MostKills").text = Scoreboard.getMostKillsPlayer();
        Util.getText("MostDeaths").text = Scoreboard.getMostDeathsPlayer();
        Util.getText("HighestKDR").text = Scoreboard.getHighestKDRPlayer();
        PhotonView mine = GetComponent<PhotonView>();
        int coins = 0;
        if (gameMode.ToLowerInvariant().Equals("infected"))
        {
            // Kills are scaled and rounded up: 5 kills give ceil(2.75) = 3 coins in infected and
            // ceil(5.5) = 6 otherwise, plus 1 for a local team win.
            coins = Mathf.CeilToInt(Scoreboard.getLocalKills() * 0.55f);
        }
        else
        {
            coins = Mathf.CeilToInt(Scoreboard.getLocalKills() * 1.1f);
        }
        if (localWin)
        {
            coins++;
        }
        Saving.incrementValue("coins", coins);
        Util.getText("MatchBonus").text = "" + coins;
        // Unity's integer Random.Range excludes the maximum, so rand is 1 to 49 and a case is won
        // one time in 49.
        int rand = UnityEngine.Random.Range(1, 50);
        if (rand == 25)
        {
            // The RPC adds the case slot on every client, including this one, but the saved case
            // count rises only here.
            mine.RPC("wonCase", PhotonTargets.All, PhotonNetwork.playerName);
            Saving.incrementValue("cases", 1);
            Util.showMessage(Localization.getPhrase("game.woncase"));
        }
        gameShell.deathScreen.SetActive(false);
        gameShell.dead = false;
        if (AdColony.IsV4VCAvailable(MyV4VC.zoneId))
        {
            // The coin button is shown unless the mode string is exactly "Infected" and this
            // client is the master.
            if (!gameMode.Equals("Infected") || !PhotonNetwork.isMasterClient)
            {
                GameObject.Find("GOL").transform.FindChild("FCoinL").gameObject.SetActive(true);
            }
        }
        Util.getText("Rank2").text = Saving.getValue("level");
        GameObject.Find("RankIcon").GetComponent<Image>().sprite = Ranking.getRankIcon(Saving.getValue("prestige"), Saving.getValue("level"));
        // Unsaved match XP is added to the saved total. The bar width is totalXP / xpForNextLevel
        // * 81.26, clamped to 81.26, e.g. 50 of 200 gives 20.315.
        int totalXP = gameShell.tempXP + int.Parse(Saving.getValue("xp"));
        GameObject.Find("XPRemaining").GetComponent<Text>().text = Ranking.xpToNextLevel(int.Parse(Saving.getValue("level")), totalXP) + "xp";
        Util.getText("XPGained").text = "" + gameShell.tempXP;
        GameObject.Find("XPBar").GetComponent<RectTransform>().sizeDelta = (new Vector3(Mathf.Clamp(((float)totalXP / (float)Ranking.xpForNextLevel(int.Parse(Saving.getValue("level")))) * 81.26f, 0, 81.26f), 24.25f));
        // XP is saved before tempXP is zeroed, so the same XP is not counted twice.
        Saving.incrementValue("xp", gameShell.tempXP);
        gameShell.tempXP = 0;
        Saving.saveGame(false);
        // When no ad is loaded yet, none is shown this match; a new load is requested instead.
        if (!instance.popup.IsLoaded())
        {
            instance.popup.LoadAd(instance.popupRequest);
        }
        else
        {
            // The master client never sees the ad, so its match loop isn't held up. A shown pop-up
            // cannot load again, so a new one is requested for the next match.
            if (!PhotonNetwork.isMasterClient)
            {
                instance.popup.Show();
                instance.popup = new InterstitialAd("ca-app-pub-0000000000000000/0000000000");
                instance.popup.LoadAd(instance.popupRequest);
            }
        }
        // PostGame is applied locally only; the shell's gameOver runs after the state has changed.
        updateGameState((int)GameState.PostGame);
        gameShell.gameOver();
    }

    public static void sendMessage(string message)
    {
        // Does nothing when there is no shell or no local player.
        if (gameShell != null && gameShell.localPlayer != null)
        {
            gameShell.localPlayer.GetComponent<NetworkPlayer>().sendMessage(message);
        }
    }

    public string getRandomMap()
    {
        // Always returns the same map name.
        return "Little Town";
    }

    public void loadGame()
    {
        // Resets the shell and clears this player's buffered RPCs and networked objects, so the
        // respawn below starts from a clean network state.
        gameShell.setPlayerProperties(false);
        gameShell.newGame();

        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);
        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player);
        
        if(gameShell.localPlayer != null)
            PhotonNetwork.Destroy(gameShell.localPlayer.GetComponent<PhotonView>());

        gameShell.gameOverUI.SetActive(false);
        gameShell.scoreboard.SetActive(false);
        gameShell.inProgress = true;
        gameShell.lastTimeRemaining = 301.0f;
        deathCamera.SetActive(false);
            gameShell.spawnPlayer();
        gameShell.gameStart = 0;
        gameShell.ended = false;
        gameShell.deathScreen.SetActive(false);
    }

    // Get transform by player name
    public static Transform getPlayerTransformByName(string name)
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        try
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].GetComponent<PhotonView>() != null && players[i].GetComponent<PhotonView>().owner != null &&
                    players[i].GetComponent<PhotonView>().owner.name.Equals(name))
                {
                    return players[i].transform;
                }
            }
            
            return null;
        }
        catch
        {
            return null;
        }
    }

    // Get photonplayer by name
    public static PhotonPlayer getPhotonPlayerByName(string name)
    {
        // Returns the first player with this exact name, or null when none matches.
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            if (p.name.Equals(name))
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when no player has this name, -1 when the player has no team property, and
    /// otherwise the stored team number.
    /// </summary>
    public static int getPlayerTeam(string name)
    {
        PhotonPlayer player = getPhotonPlayerByName(name);
        if (player == null)
        {
            return 0;
        }
        object team;
        if (player.customProperties.TryGetValue("team", out team))
        {
            return (int)team;
        }
        return -1;
    }

    public static int getTeamCount(int teamNum)
    {
        int teamCount = 0;
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            object team;
            // Players without a team property are skipped.
            if (player.customProperties.TryGetValue("team", out team) && (int)team == teamNum)
            {
                teamCount++;
            }
        }
        return teamCount;
    }

    // Check for how many points a team had
    public static int getTeamPoints(int team)
    {
        int points = 0;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            PhotonPlayer player = PhotonNetwork.playerList[i];
            if (player == null)
            {
                continue;
            }
            object teamTest = 0;
            object value = 0;
            if (player.customProperties.TryGetValue("team", out teamTest) && (int)teamTest == team)
            {
                player.customProperties.TryGetValue("kills", out value);
                points += (int)(value ?? 0);
            }
        }
        return points;
    }
}
