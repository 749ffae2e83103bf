using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Base for a game mode. A subclass supplies the rules, and the shared fields below hold the round
/// timers and the UI it updates.
/// </summary>
public abstract class GameShell : MonoBehaviour
{
    public int pointsToWin = 0;
    public float respawnWait = 0.0f;

    public GameObject team1Score, team2Score, deathScreen;
    public UnityEngine.UI.Text respawnTime, nextRoundLabel, timerLabel;

    /// <summary>
    /// FreeForAll stores the current network time plus the game length here, and setFirstStart
    /// shares it with the room.
    /// </summary>
    public float gameStart = -1.0f, lastTimeRemaining;
    public float respawnTimer = -1.0f;
    
    public Transform localPlayer;
    public Transform localCamera;

    public bool dead = false;

    /// <summary>
    /// -10 marks "no next round scheduled". The master's PostGame tick waits while it holds this
    /// value, and reset restores it.
    /// </summary>
    public float newGameTimer = -10f;

    public int playerTeam;

    public abstract void init();

    public abstract int minimumPlayers();
    public abstract int gameLength();

    public abstract int assignTeam();

    public abstract string[] scoreboardValues();
    public abstract string[] teamNames();

    public abstract void handleDeath(Transform player, string killer, bool explosive);
    public abstract void handleRespawn();

    public abstract bool isTeamMode();

    public abstract int winningTeam();

    public abstract void newGame();

    public abstract void tick();

    public abstract void gameOver();

    public abstract bool hasWon();

    public abstract void onGameStateChanged(GameState state);

    public abstract void setPlayerProperties(bool first);

    public abstract bool addKill();

    public abstract bool addDeath();

    public abstract void spawnPlayer();

    public abstract void setTime();

    public void setTime(float time)
    {
        this.gameStart = time;
    }

    public void grabElements()
    {
        team1Score = GameObject.Find("Team1Score");
        team2Score = GameObject.Find("Team2Score");
        deathScreen = GameObject.Find("DeathScreen");
        // Each named object must exist and be active, or GameObject.Find returns null and
        // GetComponent throws.
        respawnTime = GameObject.Find("RespawnTimer").GetComponent<UnityEngine.UI.Text>();
        nextRoundLabel = GameObject.Find("NextRound").GetComponent<UnityEngine.UI.Text>();
        timerLabel = GameObject.Find("Timer").GetComponent<UnityEngine.UI.Text>();
    }

    public void reset()
    {
        this.gameStart = -1.0f;
        this.lastTimeRemaining = -1.0f;
        this.respawnTimer = -1.0f;
        this.localPlayer = null;
        this.localCamera = null;
        this.dead = false;
        this.newGameTimer = -10f;
    }

    public void setFirstStart()
    {
        // Other clients read the "start" room property back in FreeForAll.setTime.
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
        {
            { "start", this.gameStart }
        };

        PhotonNetwork.room.SetCustomProperties(props);
    }

    public Vector3 getRandomSpawn()
    {
        // The upper bound is exclusive, so this gives 0..999, and 1000 splits evenly into eight
        // residues of 125. For example, 13 % 8 = 5 picks SpawnPoint6.
        int randomSpawn = UnityEngine.Random.Range(0, 1000) % 8;
        return randomSpawn == 0 ? GameObject.Find("SpawnPoint1").transform.position : randomSpawn == 1 ? GameObject.Find("SpawnPoint2").transform.position :
            randomSpawn == 2 ? GameObject.Find("SpawnPoint3").transform.position : randomSpawn == 3 ? GameObject.Find("SpawnPoint4").transform.position : 
            randomSpawn == 4 ? GameObject.Find("SpawnPoint5").transform.position : randomSpawn == 5 ? GameObject.Find("SpawnPoint6").transform.position :
            randomSpawn == 6 ? GameObject.Find("SpawnPoint7").transform.position : GameObject.Find("SpawnPoint8").transform.position;
    }
}
