/*
 * Binds the shared UI elements by scene object name and puts per-match state back to sentinel
 * values that tick() and handleRespawn() check for.
 */
using UnityEngine;
using System;
using System.Collections;

public abstract partial class GameShell : MonoBehaviour
{
    public GameObject team1Score, team2Score;
    public UnityEngine.UI.Text timerLabel;

    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so the GetComponent calls
    /// throw if any named object is absent.
    /// </summary>
    public void grabElements()
    {
        team1Score = GameObject.Find("Team1Score");
        team2Score = GameObject.Find("Team2Score");
        deathScreen = GameObject.Find("DeathScreen");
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
        // -10 tells the master client's PostGame tick that no next round is scheduled.
        this.newGameTimer = -10f;
    }
}
