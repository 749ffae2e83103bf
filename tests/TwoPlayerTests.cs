using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The second player: another copy of the start on the same servers (the network client is one per process),
/// a new player with the given name who quick-plays the mode and map, driven by typed commands in real time.
/// </summary>
sealed class Peer : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    int marks;

    public Peer(string name, string mode, string map)
    {
        ProcessStartInfo si = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--server", Harness.RelayAddress, "--social", Harness.SocialUrl,
            "--data", Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")) })
            si.ArgumentList.Add(a);
        process = Process.Start(si);
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        UntilShown("NamePrompt");
        Run("type NameInput " + name, "press StartBtn");
        UntilShown("True", "call Scripts SocialControl.signedIn");
        Run("press PlayBtn", "press " + mode, "press " + map);
    }

    public void Run(params string[] lines)
    {
        foreach (string l in lines) process.StandardInput.WriteLine(l);
    }

    /// <summary>What the screen command prints now.</summary>
    public string Screen() => Ask("screen");

    /// <summary>Runs the command; returns what it printed.</summary>
    public string Ask(string command)
    {
        string mark = "#mark" + ++marks;
        Run(command, mark);
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            lock (output)
            {
                string o = output.ToString();
                int end = o.IndexOf("> " + mark + "\n");
                if (end >= 0)
                {
                    int start = o.LastIndexOf("> " + command + "\n", end);
                    output.Remove(0, end);
                    return o.Substring(start, end - start);
                }
            }
            if (clock.Elapsed.TotalSeconds > 30 || process.HasExited) throw new TimeoutException("other player: no answer to " + command + "\n" + output);
            Thread.Sleep(20);
        }
    }

    /// <summary>Asks for the screen (or runs the command) until it shows the text; returns that answer.</summary>
    public string UntilShown(string text, string command = "screen")
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            string s = Ask(command);
            if (s.Contains(text)) return s;
            if (clock.Elapsed.TotalSeconds > 30) throw new TimeoutException("other player: waited for " + text + "\n" + s);
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        try { Run("quit"); } catch (IOException) { }
        if (!process.WaitForExit(5000)) process.Kill();
        process.Dispose();
    }
}

public class TwoPlayerTests
{
    /// <summary>The other player's character as this game shows it.</summary>
    static Transform Other(string name) => GameManager.getPlayerTransformByName(name);

    /// <summary>Once the other stands in the arena, moves the local player 4 m from them in the row (shots there hit
    /// the head they aim at) and returns the other; turns round (look 345.6 0 is half a turn) when the other stands behind.
    /// Again if the other's character is made anew (a respawn) meanwhile.</summary>
    static Transform Opposite(string name)
    {
        while (true)
        {
            // Until the first position update comes, a new copy glides from where it was made towards the origin.
            Vector3 last = Vector3.zero;
            Harness.Until(() =>
            {
                Vector3 p = Other(name) != null ? Other(name).position : Vector3.zero, l = last;
                last = p;
                return Mathf.Abs(p.y - 1) < 0.1f && (p - l).sqrMagnitude < 1e-6f;
            }, name + " standing in the arena");
            Transform o = Other(name);
            Play.Me.position = new Vector3(0, 1, o.position.z + (o.position.z > 0 ? -4 : 4));
            if (Vector3.Dot(Play.Me.forward, o.position - Play.Me.position) < 0) Harness.Run("look 345.6 0");
            Stopwatch settle = Stopwatch.StartNew();
            while (settle.ElapsedMilliseconds < 300) { Harness.Frames(1); Thread.Sleep(5); }
            if (Other(name) == o) return o;
        }
    }

    /// <summary>The local player shoots the other, a shot at a time, until the next kill message.</summary>
    static void Kill(string name)
    {
        Opposite(name);
        string msg = PhotonNetwork.playerName + " killed " + name;
        int kills = Regex.Matches(Play.Text("ChatText"), msg).Count;
        Func<bool> killed = () => Regex.Matches(Play.Text("ChatText"), msg).Count > kills;
        Stopwatch clock = Stopwatch.StartNew();
        while (!killed())
        {
            if (clock.Elapsed.TotalSeconds > 30) throw new TimeoutException("waited for " + msg + "\n" + Harness.Screen());
            Harness.Until(() => killed() || Play.Weapons.readyToFire(), "weapon ready");
            if (killed()) break;
            Harness.Run("fire down", "fire up");
            Harness.Until(() => Play.Weapons.damageOutput == 0, "damage sent");
            Thread.Sleep(20);
        }
    }

    /// <summary>The other player (who faces +z, as after a spawn) turns to the local player and fires until it dies.</summary>
    static void KilledBy(Peer other, string name)
    {
        Transform o = Opposite(name);
        Vector3 me = Play.Me.position;
        other.UntilShown(string.Format(CultureInfo.InvariantCulture, "'{0}' at ({1:F1}, {2:F1}, {3:F1})", PhotonNetwork.playerName, me.x, me.y, me.z));
        if (me.z < o.position.z) other.Run("look 345.6 0");
        other.Run("fire down");
        Harness.Until(() => Play.Text("ChatText").Contains(name + " killed " + PhotonNetwork.playerName), "killed by " + name);
        other.Run("fire up");
    }

    static void EndRound()
    {
        GameManager.gameShell.newGameWait = 3;
        GameManager.gameShell.setTime(1);
    }

    [Fact]
    public void FreeForAllRoundWithKillRankUpScoreboardAndLeave()
    {
        string dir = Play.NewPlayer("Alice", "call Scripts Saving.setValue xp 560");
        Play.Join("freeforall", "Factory");
        Harness.UntilShown("GameMessage: Waiting for players...");
        using (Peer bob = new Peer("Bob", "freeforall", "Factory"))
        {
            // The round starts once a second player is in.
            Harness.Until(() => Regex.IsMatch(Harness.Screen(), "TimeLeft: 04:5\\d"), "round timer");
            // The other player's place, name tag, weapon, moves and firing.
            Transform b = Opposite("Bob");
            WeaponControl bw = b.GetComponent<WeaponControl>();
            Harness.UntilShown("Nametag: Bob");
            Assert.Equal("SpecialForcesRifle", bw.currentWeaponName);
            float z = b.position.z;
            bob.Run("joy 0 1", "wait 0.3", "joy 0 0", "press Slot3", "fire down");
            Harness.Until(() => b.position.z > z + 0.5f && bw.currentWeaponName == "Axe" && bw.isFiring, "Bob walking and swinging the axe");
            bob.Run("fire up", "press Slot1");
            // A headshot kill, its XP and rank up, the kill message, the victim's death screen.
            Kill("Bob");
            Harness.UntilShown("ScoreText: +150xp");
            Assert.Contains("RankPopupText: Rank 2", Harness.Screen());
            Assert.Equal(("2", "5"), (Saving.getValue("level"), Saving.getValue("xp")));
            string dead = bob.UntilShown("KilledBy: Killed by Alice");
            Assert.Matches("RespawnTimer: Respawn \\(\\d\\.\\ds\\)", dead);
            // The scoreboard's rows and adding the other player as a friend.
            Harness.Run("press ScoreBtn");
            Assert.Contains("TeamName: Team 1 \nTeamCount: (2)\nPlayerName: Alice\nKills: 1\nDeaths: 0\nRankLevel: 2\nPlayerName: Bob\nKills: 0\nDeaths: 1\nRankLevel: 1\nAddFriendBtn/Text: +", Harness.Screen());
            Harness.Run("press AddFriendBtn");
            Assert.Contains("AddFriendText: Add Bob as a friend?", Harness.Screen());
            Harness.Run("press AddFriendYes");
            Harness.UntilShown("MessageText: Friend request sent");
            Harness.Run("press MessageOk", "press ScoreBtn");
            Assert.False(Play.Shown("Scoreboard2"));
            bob.UntilShown("RespawnTimer: Respawn\n");
            bob.Run("press RespawnBtn2");
            Harness.Until(() => Other("Bob") != null, "Bob respawned");
            // The round ends on time: results, coins and XP saved, the countdown, then the next round.
            Transform old = Other("Bob");
            EndRound();
            Harness.UntilShown("Winner: Alice wins!");
            Assert.Contains("MostKills: Alice\nMostDeaths: Bob\nHighestKDR: Alice\nMatchBonus: 2\n", Harness.Screen());
            Assert.Contains("XPGained: 150\n", Harness.Screen());
            Assert.Equal(("155", "2130706434"), (Play.Saved(dir, "xp"), Play.Saved(dir, "coins")));
            bob.UntilShown("Winner: Alice wins!");
            Harness.UntilShown("NextRound: Game starts in");
            Harness.Until(() => GameManager.getGameState() == GameState.InProgress && !Play.Shown("Scoreboard2"), "next round");
            Assert.Equal(0, Scoreboard.getLocalKills());
            Harness.Until(() => Other("Bob") != null && Other("Bob") != old, "Bob's new round");
            // Leaving mid-round keeps the round's XP; the other player becomes master and ends rounds.
            Kill("Bob");
            int xp = GameManager.gameShell.tempXP;
            Assert.True(xp >= 110);
            Harness.Run("press MenuBtn", "press LeaveBtn");
            Harness.UntilShown("Rank: 2");
            Assert.Equal("" + (155 + xp), Play.Saved(dir, "xp"));
            bob.Run("call GameManager(Clone) FreeForAll.setTime 1");
            bob.UntilShown("Winner: Bob wins!");
        }
    }

    [Fact]
    public void TeamDeathmatchTeamsWinnerDeathAndInactivity()
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk Martyrdom");
        Play.Join("teamdeathmatch", "Sandstorm");
        Harness.UntilShown("GameMessage: Waiting for players...");
        using (Peer bob = new Peer("Bob", "teamdeathmatch", "Sandstorm"))
        {
            // One player on each team (the first player's team is settled again when its first round waits).
            Harness.Until(() => GameManager.getGameState() == GameState.InProgress && GameManager.getPlayerTeam("Bob") > 0, "Bob's team");
            int mine = GameManager.gameShell.playerTeam, his = GameManager.getPlayerTeam("Bob");
            Assert.Equal(new[] { 1, 2 }, new[] { mine, his }.OrderBy(t => t));
            Transform b = Opposite("Bob");
            // Teams: an enemy's name tag stays blank, and a teammate takes no damage.
            Assert.DoesNotContain("Nametag: Bob", Harness.Screen());
            GameManager.gameShell.setTeam(his);
            Harness.Until(() => b.GetComponent<Health>().team == his && GameManager.getPlayerTeam("Alice") == his, "Alice on Bob's team");
            Play.Shoot();
            Harness.Frames(20);
            Assert.Null(Play.Weapons.lastShot);
            GameManager.gameShell.setTeam(mine);
            // The kill scores for the killer's team, which wins the round.
            Kill("Bob");
            Transform old = Other("Bob");
            EndRound();
            Harness.UntilShown("Winner: Team " + mine + " wins!");
            Harness.Until(() => GameManager.getGameState() == GameState.InProgress && Other("Bob") != null && Other("Bob") != old, "next round");
            // Killed by the other team: death screen, ragdoll, death camera on the killer, no respawn yet;
            // the Martyrdom perk drops a grenade; the team panels.
            KilledBy(bob, "Bob");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Equipment>());
            Harness.Run("press RespawnBtn2");
            Assert.True(Play.Shown("DeathScreen"));
            Assert.Contains("KilledBy: Killed by Bob", Harness.Screen());
            Assert.Matches("RespawnTimer: Respawn \\(\\d\\.\\ds\\)", Harness.Screen());
            Assert.NotNull(GameObject.Find("PlayerRag(Clone)"));
            Assert.Equal(Other("Bob"), GameObject.Find("DeathCamera").GetComponent<DeathCamera>().target);
            Harness.Run("press ScoreBtn");
            Assert.Contains("TeamName: Team " + mine + " \nTeamCount: (1)\nPlayerName: Alice\nKills: 0\nDeaths: 1", Harness.Screen());
            Assert.Contains("TeamName: Team " + his + " \nTeamCount: (1)\nPlayerName: Bob\nKills: 1\nDeaths: 0", Harness.Screen());
            // Dead without respawning for over two minutes: back to the menu.
            Harness.Frames(124 * 60);
            Harness.UntilShown("You were disconnected due to inactivity");
            Assert.True(Play.Shown("PlayBtn"));
            // Bob, now master, ends the round; his team won it.
            bob.Run("call GameManager(Clone) TeamDeathmatch.setTime 1");
            bob.UntilShown("Winner: Team " + his + " wins!");
        }
    }

    [Fact]
    public void InfectedCountdownInfectionSpreadAndWin()
    {
        Play.NewPlayer("Alice");
        Play.Join("infected", "Farm");
        ((Infected)GameManager.gameShell).infectDelay = 4;
        GameManager.gameShell.newGameWait = 3;
        using (Peer bob = new Peer("Bob", "infected", "Farm"))
        {
            Harness.UntilShown("GameMessage: Infection in 3");
            Harness.Until(() => Play.Text("ChatText").Contains(" has been infected!"), "first infection");
            string zombie = Regex.Match(Play.Text("ChatText"), "(\\w+) has been infected!").Groups[1].Value;
            Harness.Until(() => GameManager.getGameState() == GameState.InProgress && GameManager.getPlayerTeam(zombie) == 2, "the infected on team 2");
            bob.UntilShown(" has been infected!");
            if (zombie == "Alice") Kill("Bob");
            else KilledBy(bob, "Bob");
            string survivor = zombie == "Alice" ? "Bob" : "Alice";
            // The first infected's pistol gives way to the axe after a kill.
            Harness.Until(() => (zombie == "Alice" ? Play.Me : Other("Bob")).GetComponent<WeaponControl>().currentWeaponName == "Axe", "the killer's axe");
            Harness.UntilShown("Winner: Infected wins!");
            Assert.Contains(survivor + " has been infected!", Play.Text("ChatText"));
            // A rejoin in the last second before the next round loads the game anew.
            Harness.Until(() => GameManager.gameShell.newGameTimer - (float)PhotonNetwork.time < 1, "the last second");
            Transform me = Play.Me;
            GameManager.gameShell.joinGame();
            Assert.NotSame(me, Play.Me);
        }
    }
}
