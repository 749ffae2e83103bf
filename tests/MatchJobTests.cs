/*
 * Drives a single-player match the way a player plays it, through the shared Play helpers and
 * Harness commands. Each test starts a new player from the menu and, in most cases, enters the
 * offline survival match. It then places the player and a held-still enemy with Play.Target,
 * presses on-screen buttons, fires or delivers damage by RPC, and checks HUD text, weapon state
 * and health. Every survival test resets the static GameManager.survivalMode in a finally block so
 * the flag does not carry into the next test. The helpers read the local player through
 * GameManager.gameShell, so they only work once a match has put that player in place.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Single-player match play (weapons, damage, grenades, pickups, moving, chat, scoreboard, rank up, test room, FPS), from the menu start as a player plays it.</summary>
public class MatchJobTests
{
    /// <summary>
    /// These three read the local player through Play.Me, so they are valid only after a match has
    /// placed that player. HpShown searches the Image children of the "Health" object, inactive
    /// ones included, and counts those whose own GameObject is active. The tests compare it with
    /// the rounded-up health, so the bar shows one image per point.
    /// </summary>
    static Health MyHealth => Play.Me.GetComponent<Health>();
    static TouchControl Control => Play.Me.GetComponent<TouchControl>();
    static int HpShown => GameObject.Find("Health").GetComponentsInChildren<Image>(true).Count(i => i.gameObject.activeSelf);

    /// <summary>Survival (offline Forest, wave 1) from a new player with the given menu commands.</summary>
    static void Survival(params string[] menu)
    {
        Play.NewPlayer("Alice", menu);
        Play.Survival();
    }

    /// <summary>Damage as a shot's RPC delivers it to the local player.</summary>
    static void Hit(float damage, bool explosive = false)
    {
        // Sends takeDamage to all clients with "Enemy" as the attacker and the explosive flag, as
        // a shot's RPC would. It then waits two frames so the damage and the health bar are
        // applied before the caller asserts.
        Play.Me.GetComponent<PhotonView>().RPC("takeDamage", PhotonTargets.All, damage, "Enemy", explosive);
        Harness.Frames(2);
    }

    [Fact]
    public void ReloadSwitchSlotsScopeAndEquipmentCount()
    {
        try
        {
            Survival("call Scripts Saving.setValue primary \"Marksman Rifle\"");
            Play.Target(10);
            for (int i = 0; i < 3; i++) Play.Shoot();
            // The Marksman Rifle's clip holds 10, so three shots leave "7/10" (clip/reserve).
            // Reloading moves three rounds from the reserve, so the press gives "10/7" at once.
            Harness.Until(() => Play.Text("Slot1Ammo") == "7/10", "three shots taken");
            // The reload press comes only once the weapon is ready again, since the ammo text is
            // checked straight after it.
            Harness.Until(() => Play.Weapons.readyToFire(), "ready");
            Harness.Run("press ReloadBtn");
            Assert.Equal("10/7", Play.Text("Slot1Ammo"));
            // Scoping waits until the reload has finished.
            Harness.Until(() => !Play.Weapons.reloading, "reload done");

            Harness.Run("press ScopeBtn");
            Assert.True(Play.Weapons.scoped);
            Assert.True(Play.Shown("Scope2"));
            Harness.Run("press ScopeBtn");
            Assert.False(Play.Weapons.scoped);
            Assert.False(Play.Shown("Scope2"));

            Harness.Run("press Slot2");
            Assert.Equal("Pistol", Play.Weapons.currentWeaponName);
            // The pistol in slot 2 has no scope, so the scope button is hidden.
            Assert.False(Play.Shown("ScopeBtn"));
            Harness.Run("press Slot3");
            Assert.Equal("Axe", Play.Weapons.currentWeaponName);
            Harness.Run("press Slot4");
            Assert.Equal("FragGrenade", Play.Weapons.currentWeaponName);
            // The only grenade is thrown, so slot 4 shows 0 and the weapon goes back to slot 1 by
            // itself. A later press of Slot4 with no grenade leaves the rifle in hand.
            Play.Shoot();
            Assert.Equal("0", Play.Text("Slot4Ammo"));
            Harness.Until(() => Play.Weapons.currentWeaponName == "MarksmanRifle", "back to slot 1 with no grenade left");
            Harness.Run("press Slot4");
            Harness.Frames(2);
            Assert.Equal("MarksmanRifle", Play.Weapons.currentWeaponName);

            // Clears the enemies' animator triggers so the check below sees only triggers set by
            // the F key. The ?. covers an animator with no trigger list yet.
            foreach (SurvivalAI ai in Play.AIs()) ai.GetComponent<Animator>().triggers?.Clear();
            Harness.Until(() => Play.Weapons.readyToFire(), "ready");
            Harness.Run("key F");   // the keyboard fires the local weapon only
            // One round leaves the refilled clip: 10 - 1 = 9, with the reserve still at 7. The
            // enemies' animators get no "shoot" trigger from it.
            Assert.Equal("9/7", Play.Text("Slot1Ammo"));
            Assert.DoesNotContain(Play.AIs(), ai => ai.GetComponent<Animator>().triggers?.Contains("shoot") == true);
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void DamageWithPerkHealthBarAndSurvivalDeath()
    {
        try
        {
            Survival("call Scripts Saving.setValue perk Juggernaut");
            Play.Target(20);
            // h is taken as the baseline rather than assuming 100, because the player may have
            // lost health before the enemies were held still.
            float h = MyHealth.health;
            Hit(30);
            // Juggernaut cuts a non-explosive hit by a tenth, so 30 becomes 27. The bar shows the
            // rounded-up health.
            Assert.Equal(h - 27, MyHealth.health, 3);
            Assert.Equal(Mathf.CeilToInt(h - 27), HpShown);
            // An explosive hit of 20 takes full effect under Juggernaut, so the total loss becomes
            // 27 + 20 = 47.
            Hit(20, true);
            Assert.Equal(h - 47, MyHealth.health, 3);
            // Juggernaut cuts the next 60 to 54, and 47 + 54 is more than a full 100. Survival
            // death then shows the game-over screen with the wave reached and an empty bar.
            Hit(60);
            Harness.UntilShown("Wave: Wave: 1");
            Assert.True(Play.Shown("GameOverSurvival"));
            Assert.Equal(0, HpShown);
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void EnemyKilledLeavesRagdollAndCountsDown()
    {
        try
        {
            Survival();
            // Target sets the enemy to 1000 health, so 1000 damage credited to "Alice" takes it to
            // exactly zero. The kill leaves a ragdoll and one enemy remaining, the wave's kill
            // count becomes 1, and the HUD shows one enemy left.
            Health ai = Play.Target(5);
            ai.GetComponent<PhotonView>().RPC("takeDamage", PhotonTargets.All, 1000f, "Alice", false);
            Harness.Frames(2);
            Assert.True(Play.Shown("PlayerRag(Clone)"));
            Assert.Single(Play.AIs());
            Assert.Equal(1, ((WaveSurvival)GameManager.gameShell).kills);
            Assert.Contains("Enemies: 1", Harness.Screen());
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void FragGrenadeHurtsEnemyAndThrower()
    {
        try
        {
            Survival();
            // The grenade is thrown at an enemy 4 m ahead, then the player walks forward for 30
            // frames. The blast reaches both: the enemy loses less than 120, which the check's
            // message ties to distance, and the thrower is hurt too.
            Health target = Play.Target(4);
            float h = MyHealth.health;
            Harness.Run("press Slot4");
            Play.Shoot();
            Harness.Run("joy 0 1");
            Harness.Frames(30);
            Harness.Run("joy 0 0");
            Harness.Until(() => target.health < 1000, "blast");
            Assert.True(target.health > 1000 - 120, "less with distance");
            Assert.True(MyHealth.health < h, "thrower hurt");
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void FlashbangSlowsLookThenRecovers()
    {
        try
        {
            // The same throw with a flashbang divides look sensitivity by 1.5 and does no damage.
            Survival("call Scripts Saving.setValue equipment Flashbang");
            Play.Target(4);
            float s = Control.sensitivity, h = MyHealth.health;
            Harness.Run("press Slot4");
            Play.Shoot();
            Harness.Run("joy 0 1");
            Harness.Frames(30);
            Harness.Run("joy 0 0");
            Harness.Until(() => Control.sensitivity < s, "flash");
            Assert.Equal(s / 1.5f, Control.sensitivity, 4);
            Assert.Equal(h, MyHealth.health, 3);
            // A second flash two seconds after the first stacks on it and divides again, 1.5 * 1.5
            // = 2.25. After 4.5 more seconds the first has worn off and only the second's 1.5
            // remains. Sensitivity then returns to its start value.
            Harness.Run("wait 2", "call Player(Clone) WeaponControl.handleFlashbang");   // a second flash before the first wears off
            Assert.Equal(s / 2.25f, Control.sensitivity, 4);
            Harness.Run("wait 4.5");
            Assert.Equal(s / 1.5f, Control.sensitivity, 4);
            Harness.Until(() => Math.Abs(Control.sensitivity - s) < 1e-4f, "recovered");
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void AmmoAndHealthPickups()
    {
        try
        {
            Survival();
            Play.Target(10);
            // One rifle shot and the thrown grenade empty part of the clip and all of slot 4, so
            // each crate has something to refill.
            Play.Shoot();
            Harness.Run("press Slot4");
            Play.Shoot();
            Harness.UntilShown("Slot4Ammo: 0");
            Harness.Until(() => Play.Weapons.currentWeaponName == "SpecialForcesRifle", "slot 1");
            Assert.NotEqual("30/30", Play.Text("Slot1Ammo"));
            Harness.Frames(200);
            // The 40 damage leaves at most 60 health for the health crate to restore.
            Hit(40);
            // The player is placed at (0, 1, -15) facing +z. Moving right reaches the ammo crate,
            // which refills the clip to 30/30 and the grenade to 1. Moving left then reaches the
            // health crate, which brings health back to 100 and a full bar.
            Play.Me.position = new Vector3(0, 1, -15);
            Play.Me.rotation = Quaternion.identity;
            Harness.Run("joy 1 0");
            Harness.Until(() => Play.Text("Slot1Ammo") == "30/30", "ammo crate");
            Assert.Equal("1", Play.Text("Slot4Ammo"));
            Assert.True(MyHealth.health <= 60);
            Harness.Run("joy -1 0");
            Harness.Until(() => MyHealth.health == 100, "health crate");
            Assert.Equal(100, HpShown);
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void MoveJumpLook()
    {
        try
        {
            Survival();
            Play.Target(20);
            // Facing +z, moving forward must raise z by more than 1 while x stays the same to two
            // decimals.
            Play.Me.rotation = Quaternion.identity;
            Harness.Frames(10);
            Vector3 start = Play.Me.position;
            Harness.Run("joy 0 1");
            Harness.Frames(30);
            Harness.Run("joy 0 0");
            Assert.True(Play.Me.position.z > start.z + 1, "moved forward");
            Assert.Equal(start.x, Play.Me.position.x, 2);
            float ground = Play.Me.position.y;
            Harness.Run("key Space");
            // A jump must rise more than 0.5 above the ground height and come back to within 0.05
            // of it. A sideways drag of 80 then turns the yaw past 1 degree.
            Harness.Until(() => Play.Me.position.y > ground + 0.5f, "jump up");
            Harness.Until(() => Mathf.Abs(Play.Me.position.y - ground) < 0.05f, "landed");
            Harness.Run("look 80 0");
            Assert.True(Play.Me.eulerAngles.y > 1, "turned");
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void ChatIsCensored()
    {
        try
        {
            Survival();
            // The sent line shows with the sender's name and the bad word masked, and the send
            // window closes.
            Harness.Run("press ChatBtn", "type ChatInput hello shit", "press SendBtn");
            Harness.UntilShown("ChatText: <Alice> hello ****");
            Assert.False(Play.Shown("SendWindow"));
        }
        finally { GameManager.survivalMode = false; }
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void ScoreboardAndTeamPointsOfAPlayerWithOnlyATeam(int team)
    {
        // This test joins team deathmatch rather than survival, so no survivalMode reset is
        // needed.
        Play.NewPlayer();
        Play.Join("teamdeathmatch");
        GameManager.gameShell.setTeam(team);
        // Nulls every scoreboard property except the team, so the scoreboard and team points must
        // fall back to zero. The check expects one player, 0 kills, 0 deaths and team points of
        // "0".
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "kills", null }, { "deaths", null }, { "level", null }, { "prestige", null }, { "uid", null } });
        Harness.Run("press ScoreBtn");
        Assert.Contains("TeamName: Team " + team + " \nTeamCount: (1)\nPlayerName: Alice\nKills: 0\nDeaths: 0\n", Harness.Screen());
        Assert.Equal("0", Harness.Run("call GameManager(Clone) GameManager.getTeamPoints " + team));
    }

    [Fact]
    public void RankUpDuringMatch()
    {
        try
        {
            // XP starts at 560, and the returned dir lets the saved values be read from data.bin.
            string dir = Play.NewPlayer("Alice", "call Scripts Saving.setValue xp 560");
            Play.Survival();
            // The kill credit a shooter's client receives (Health.addKill sends addXP 10 to the killer).
            Play.Me.GetComponent<PhotonView>().RPC("addXP", PhotonTargets.All, 10);
            // The credit ranks the player up mid-match: the popup shows rank 2, and data.bin holds
            // level 2 and a carried-over XP of 5.
            Harness.UntilShown("RankPopupText: Rank 2");
            Assert.Equal("2", Play.Saved(dir, "level"));
            Assert.Equal("5", Play.Saved(dir, "xp"));
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void TestRoomAndFps()
    {
        Play.NewPlayer();
        Harness.Run("load test");
        // Loading "test" joins a room of that name, with GameManager, ChatManager and HUDFPS
        // enabled on the Connector.
        Harness.Until(() => PhotonNetwork.room != null && Play.Shown("HUD"), "test room");
        Assert.Equal("test", PhotonNetwork.room.name);
        GameObject c = GameObject.Find("Connector");
        Assert.True(c.GetComponent<GameManager>().enabled && c.GetComponent<ChatManager>().enabled && c.GetComponent<HUDFPS>().enabled);
        Harness.UntilShown("GameMessage: Waiting for players...");
        Harness.Until(() => Play.Text("FPS").EndsWith(" FPS"), "fps");
        // The FPS label reads "60.0 FPS" once it has a value.
        Assert.Equal("60.0 FPS", Play.Text("FPS"));
    }
}
