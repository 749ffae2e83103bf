using System;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

/// <summary>The rules the match jobs rest on, through the scripts as the start joins them.</summary>
public class MatchRuleTests
{
    /// <summary>The mode's rules read the players' "team" and "kills": here the local player's, as "team kills" for
    /// each case; each result reads "assigned-team winning-team round-over".</summary>
    [Theory]
    [InlineData("freeforall", "1 1 False", "1 1 False", "1 1 True")]
    [InlineData("teamdeathmatch", "1 1 False", "2 1 False", "1 2 True")]
    [InlineData("infected", "1 2 True", "1 1 True", "1 2 True")]
    [InlineData("survival", "1 1 False", "2 1 False", "1 2 False")]
    public void ModeRulesForTeamChoiceWinnerAndRoundEnd(string mode, string noTeam, string team1, string team2With50)
    {
        Play.NewPlayer();
        try
        {
            if (mode == "survival") Play.Survival();
            else Play.Join(mode);
            GameShell shell = GameManager.gameShell;
            shell.gameStart = PhotonNetwork.time + 100;
            if (shell is Infected i)
            {
                Assert.False(i.hasWon());   // no end before the first infection
                i.firstInfected = true;
            }
            string[] got = new[] { (0, 0), (1, 0), (2, 50) }.Select(c =>
            {
                PhotonNetwork.player.SetCustomProperties(new Hashtable { { "team", c.Item1 }, { "kills", c.Item2 } });
                return shell.assignTeam() + " " + shell.winningTeam() + " " + shell.hasWon();
            }).ToArray();
            Assert.Equal(new[] { noTeam, team1, team2With50 }, got);
        }
        finally { GameManager.survivalMode = false; }
    }

    /// <summary>Beyond its range a shot does damage times range / distance; the rows with a range
    /// shorten it so that every shot lands (a shotgun's pellets at 2 m); each pellet does its own share.</summary>
    [Theory]
    [InlineData("Special Forces Rifle", "Slot2", 40, 9.375)]       // the pistol: 15 times 25/40
    [InlineData("Special Forces Rifle", "Slot1", 10, 9.600, 8f)]   // automatic: 12 times 8/10
    [InlineData("Battle Rifle", "Slot1", 10, 33.598, 8f)]          // burst: three shots of 14 times 8/10
    [InlineData("Sniper Rifle", "ScopeBtn", 45, 60)]               // the sniper rifle has no falloff
    [InlineData("Special Forces Rifle", "Slot3", 3, 0)]            // the axe reaches 2.5 m
    [InlineData("Pump Shotgun", "Slot1", 2, 47.940, 1.6f)]         // five pellets of 12 times 1.6/2.0025 (the eye is 0.1 m low)
    [InlineData("Auto Shotgun", "Slot1", 2, 31.960, 1.6f)]
    public void DamageFallsOffBeyondRange(string primary, string button, float distance, float damage, float range = 0)
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk none", "call Scripts Saving.setValue primary \"" + primary + "\"");
        try
        {
            Play.Survival();
            Health target = Play.Target(distance);
            Harness.Run("press " + button);
            if (range > 0) Play.Weapons.currentWeapon.range = range;
            Play.Shoot();
            if (damage > 0) Harness.Until(() => target.health < 1000, "a hit");
            Harness.Frames(60);
            Assert.Equal(damage, 1000 - target.health, 3);
        }
        finally { GameManager.survivalMode = false; }
    }

    /// <summary>A player (not an enemy of the survival waves, whose hits all count on its body) stands 4 m ahead,
    /// its head at eye height or 0.8 m higher.</summary>
    [Theory]
    [InlineData("Special Forces Rifle", "Slot1", "none", 1.8f, 12)]
    [InlineData("Special Forces Rifle", "Slot1", "none", 1f, 18)]
    [InlineData("Special Forces Rifle", "Slot1", "Hollow Points", 1f, 19.8f)]
    [InlineData("Sniper Rifle", "ScopeBtn", "none", 1f, 120)]
    [InlineData("Auto Shotgun", "Slot1", "none", 1f, 60)]   // five pellets, each with the head bonus
    public void HeadshotAndHollowPointsMultiplyDamage(string primary, string button, string perk, float height, float damage)
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk \"" + perk + "\"", "call Scripts Saving.setValue primary \"" + primary + "\"");
        try
        {
            Play.Survival();
            Play.Target(50);
            Health other = PhotonNetwork.Instantiate("Player", new Vector3(0, height, -16), Quaternion.identity, 0).GetComponent<Health>();
            Harness.Frames(2);
            other.health = 1000;
            Harness.Run("press " + button);
            if (primary.EndsWith("Shotgun")) { Play.Weapons.currentWeapon.recoil = 0; GameManager.crosshair.factor = 0; }   // no spread
            Play.Shoot();
            Harness.Until(() => other.health < 1000, "a hit");
            Harness.Frames(30);
            Assert.Equal(1000 - damage, other.health, 3);
            Assert.Equal(height == 1f, GameManager.gameShell.lastHeadshot);
        }
        finally { GameManager.survivalMode = false; }
    }

    [Theory]
    [InlineData("none", false, 80)]
    [InlineData("Juggernaut", false, 82)]
    [InlineData("Juggernaut", true, 80)]
    [InlineData("Blast Shield", true, 87)]
    public void PerksCutDamageTakenAndHealthBarFollows(string perk, bool explosive, float health)
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk \"" + perk + "\"");
        try
        {
            Play.Survival();
            Play.Still();
            float before = Play.Life.health;   // less any hit the enemies landed first
            Play.Life.takeDamage(20, "Enemy", explosive);
            Assert.Equal(100 - health, before - Play.Life.health, 3);
            Assert.Equal(Mathf.CeilToInt(Play.Life.health), GameObject.Find("Health").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void RegenerationStartsAfterFiveQuietSecondsAtOneAndAHalfPerSecond()
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk none");
        try
        {
            Play.Survival();
            Play.Still();
            Play.Life.takeDamage(30, "Enemy", false);
            float h = Play.Life.health;
            Harness.Frames(5 * 60 - 2);
            Assert.Equal(h, Play.Life.health);
            Harness.Frames(2 * 60 + 2);
            Assert.InRange(Play.Life.health - h, 2.9f, 3.05f);
            Assert.Equal(Mathf.CeilToInt(Play.Life.health), GameObject.Find("Health").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void NoDamageWhileNoRoundIsOn()
    {
        Play.NewPlayer();
        Play.Join("freeforall");
        Play.Life.takeDamage(50, "Bob", false);
        Assert.Equal(100, Play.Life.health);
    }

    /// <summary>A kill's credit (the addXP call the victim sends) adds 10 XP; levels need 500 * 1.13^(level - 1) XP in
    /// all, the rest carries over, and level 40 is the top.</summary>
    [Theory]
    [InlineData(1, 560, 2, 5, 0)]
    [InlineData(1, 500, 1, 500, 10)]
    [InlineData(2, 630, 3, 2, 0)]
    [InlineData(40, 100000, 40, 100000, 10)]
    public void KillCreditXpAndRankUp(int level, int xp, int newLevel, int newXp, int pending)
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue level " + level, "call Scripts Saving.setValue xp " + xp);
        Play.Join("freeforall");
        Harness.Run("call Player(Clone) NetworkPlayer.addXP 10");
        Assert.Equal(("" + newLevel, "" + newXp, pending), (Saving.getValue("level"), Saving.getValue("xp"), GameManager.gameShell.tempXP));
        Assert.Equal(newLevel > level, Harness.Screen().Contains("RankPopupText: Rank " + newLevel));
        Assert.Contains("KillsText: Kills: 0/50", Harness.Screen());
    }

    /// <summary>A player that spawned inside another walks out of it; a player moved by its position, as the network
    /// moves remote players, still takes a pickup on this copy.</summary>
    [Fact]
    public void SharedSpawnWalksApartAndMovedPlayersTakePickups()
    {
        Play.NewPlayer();
        try
        {
            Play.Survival();
            Play.Still();
            Transform other = PhotonNetwork.Instantiate("Player", Play.Me.position, Play.Me.rotation, 0).transform;
            Vector3 start = Play.Me.position;
            Harness.Run("joy 0 1", "wait 1", "joy 0 0");
            Assert.True(Vector3.Distance(start, Play.Me.position) > 1, "moved out of the other player");
            PickupBonus crate = UnityEngine.Object.FindObjectsOfType<PickupBonus>().First(p => p.type == PickupBonus.PickupType.Health);
            other.position = crate.transform.position;
            Harness.Frames(3);
            Assert.True(crate.used);
        }
        finally { GameManager.survivalMode = false; }
    }
}
