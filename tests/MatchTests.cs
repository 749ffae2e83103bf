/*
 * Starts a new player from the menu, takes them into a match and plays it through shared helpers
 * used by every match test file. Play.NewPlayer resets process-wide static state, starts the
 * harness and signs in. Join or Survival then waits until the local player stands in a match. The
 * accessors reach that player through GameManager.gameShell.localPlayer, while Still, Target,
 * Shoot and Aim arrange the enemies and drive input. MatchTests uses these to check the HUD in
 * each mode, a full survival run and per-weapon damage, plus two standalone checks on position
 * serialization and two small components.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What the match tests share: a new player from the menu start, joining a match, the local player.</summary>
static class Play
{
    /// <summary>A new player, named, signed in, on the main menu, with the scripts' process-wide state as a new
    /// process has it; then the given menu commands (e.g. Saving.setValue).</summary>
    public static string NewPlayer(string name = "Alice", params string[] menu)
    {
        // These fields are static and outlive a test, so each is put back to its starting value
        // before the harness starts. Otherwise a previous test's sign-in, mode, shell, player
        // properties or pending message would carry over.
        SocialControl.signedIn = false;
        SocialControl.needsBackup = true;
        SocialControl.userId = "-1";
        GameManager.gameMode = "teamdeathmatch";
        GameManager.survivalMode = false;
        GameManager.hollow = false;
        GameManager.gameShell = null;
        PhotonNetwork.player.customProperties.Clear();
        Util.nextMessage = string.Empty;
        // Harness.Start returns the directory whose data.bin Saved reads.
        string dir = Harness.Start();
        Harness.Until(() => Shown("NameInput"), "name prompt");
        Harness.Run("type NameInput " + name, "press StartBtn");
        Harness.Until(() => SocialControl.signedIn, "signed in");
        // Menu commands run after sign-in, so Saving.setValue calls land on the signed-in player's
        // save.
        Harness.Run(menu);
        return dir;
    }

    /// <summary>Quick play: mode and map, until the local player stands in the match with its slots filled.</summary>
    public static void Join(string mode, string map = "Warehouse")
    {
        Harness.Run("press PlayBtn", "press " + mode, "press " + map);
        // gameShell is checked first because Me reads it.
        Harness.Until(() => GameManager.gameShell != null && Me != null, "local player in " + map);
        // A Slot4Name line on screen means the weapon slots are filled.
        Harness.UntilShown("Slot4Name: ");
    }

    /// <summary>Survival from the menu: the offline Forest match, until wave 1's two enemies are there.</summary>
    public static void Survival()
    {
        Harness.Run("press SurvivalBtn");
        // The survival shell, a local player and exactly two enemies mark wave 1 as ready.
        Harness.Until(() => GameManager.gameShell is WaveSurvival && Me != null && AIs().Length == 2, "wave 1's two enemies");
    }

    /// <summary>A value as the save file data.bin holds it.</summary>
    public static string Saved(string dir, string key)
    {
        // data.bin holds Base64 of UTF-8 text made of key=value parts split by '/'. For key "xp"
        // in "level=2/xp=5" the result is "5". First throws when the key is missing, and the "="
        // after the key keeps "xp" from matching a part such as "xpx=1".
        string plain = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(dir, "data.bin"))));
        return plain.Split('/').First(p => p.StartsWith(key + "=")).Substring(key.Length + 1);
    }

    /// <summary>
    /// These read the shell's local player, so Me throws when there is no shell.
    /// </summary>
    public static Transform Me => GameManager.gameShell.localPlayer;
    public static WeaponControl Weapons => Me.GetComponent<WeaponControl>();
    public static Health Life => Me.GetComponent<Health>();
    public static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    /// <summary>
    /// Shown is true when Commands.FindObject, called with true as its second argument, returns an
    /// object for the name.
    /// </summary>
    public static bool Shown(string name) => Commands.FindObject(name, true) != null;
    public static SurvivalAI[] AIs() => UnityEngine.Object.FindObjectsOfType<SurvivalAI>();

    /// <summary>The survival enemies held still (no walking, falling or firing), aside at (20, 1.8, 0).</summary>
    public static SurvivalAI[] Still()
    {
        // Turning off the AI script and nav agent and making the body kinematic stops walking,
        // falling and firing. Every enemy goes to the same point aside.
        foreach (SurvivalAI ai in AIs())
        {
            ai.enabled = false;
            ai.GetComponent<NavMeshAgent>().enabled = false;
            ai.GetComponent<Rigidbody>().isKinematic = true;
            ai.transform.position = new Vector3(20, 1.8f, 0);
        }
        // Returns a fresh search, so the caller gets the enemies in their held state.
        return AIs();
    }

    /// <summary>The player at (0, 1, -20) facing +z and a still enemy the given distance straight ahead, its middle at
    /// eye height, with health to spare; the other enemy stands aside.</summary>
    public static Health Target(float distance)
    {
        // The first held enemy becomes the target, placed the given distance ahead on z at a
        // height of 1.8. Its health of 1000 lets damage be read as 1000 minus health.
        Health h = Still()[0].GetComponent<Health>();
        Me.position = new Vector3(0, 1, -20);
        h.transform.position = new Vector3(0, 1.8f, -20 + distance);
        h.health = 1000;
        return h;
    }

    /// <summary>One pull of the trigger once the weapon is ready.</summary>
    public static void Shoot()
    {
        Harness.Until(() => Weapons.readyToFire(), "weapon ready");
        // The trigger is pressed and released once. A burst weapon fires its whole burst from this
        // one pull, as the ammo check in ShootingPerWeaponClass expects.
        Harness.Run("fire down", "fire up");
    }

    /// <summary>Turns the player (a drag to look) to face the point.</summary>
    public static void Aim(Vector3 p)
    {
        // The yaw needed is the difference between the two headings in the x-z plane, wrapped into
        // [-180, 180). For a raw 270 degrees, (270 % 360 + 540) % 360 - 180 = -90, a quarter turn
        // the short way.
        Vector3 d = p - Me.position, f = Me.forward;
        float a = (Mathf.Atan2(d.x, d.z) - Mathf.Atan2(f.x, f.z)) * Mathf.Rad2Deg;
        a = ((a % 360) + 540) % 360 - 180;
        // Turns degrees into a horizontal drag by undoing the look mapping: screen width over 20,
        // divided by 2000 times the frame time and the player's sensitivity. Invariant formatting
        // keeps a '.' decimal point in the command whatever the culture.
        float dx = a * (UnityEngine.Screen.width / 20f) / (2000 * Commands.Frame * Me.GetComponent<TouchControl>().sensitivity);
        Harness.Run(FormattableString.Invariant($"look {dx} 0"));
    }
}

public class MatchTests
{
    [Fact]
    public void SetupPerModeWiresHud()
    {
        // Each mode starts from a new player. The HUD must show the default loadout and the local
        // player's name, and the room's "gm" property and the game state must show the mode before
        // the match starts.
        foreach (string mode in new[] { "freeforall", "teamdeathmatch", "infected" })
        {
            Play.NewPlayer();
            Play.Join(mode);
            Harness.UntilShown("GameMessage: Waiting for players...");
            Harness.UntilShown("FPS: 60.0 FPS");
            string s = Harness.Screen();
            Assert.Contains("Slot1Ammo: 30/30\nSlot1Name: Special Forces Rifle\nSlot2Ammo: 12/12\nSlot2Name: Pistol\nSlot3Name: Axe\nSlot4Ammo: 1\nSlot4Name: Frag Grenade", s);
            Assert.Contains("local player Player(Clone) 'Alice'", s);
            Assert.Equal((mode, GameState.PreGame), ((string)PhotonNetwork.room.customProperties["gm"], GameManager.getGameState()));
        }
    }

    [Fact]
    public void SurvivalWavesKillsResultsAndExit()
    {
        string dir = Play.NewPlayer();
        try
        {
            Play.Survival();
            Harness.UntilShown("Enemies: 2");
            Assert.Contains("TimeLeft: Wave 1", Harness.Screen());
            WaveSurvival w = (WaveSurvival)GameManager.gameShell;
            // Health this high keeps the player alive through wave 1, and lets the check below
            // show that the next wave heals back to 100.
            Play.Life.health = 100000;   // outlives wave 1's enemies; the next wave heals back to full
            // Each pass aims at the first remaining enemy, waits for the weapon and fires once,
            // ending when the wave number changes. 60 is passed as Until's third argument.
            Harness.Until(() =>
            {
                if (w.wave != 1) return true;
                SurvivalAI ai = Play.AIs().FirstOrDefault();
                if (ai == null) return false;
                Play.Aim(ai.transform.position);
                Harness.Until(() => w.wave != 1 || Play.Weapons.readyToFire(), "weapon ready");
                // The wave may change during the wait, so the shot is fired only while the match
                // is still in wave 1.
                if (w.wave == 1) Harness.Run("fire down", "fire up");
                return w.wave != 1;
            }, "wave 2", 60);
            Harness.UntilShown("Enemies: 3");
            Assert.Contains("TimeLeft: Wave 2", Harness.Screen());
            Assert.Contains("Slot1Ammo: 30/30", Harness.Screen());
            Assert.Equal(100, Play.Life.health);
            // 100 damage at full health ends the run in wave 2 and brings up the results: two
            // kills, accuracy as hits over shots rounded to a percent, and a reward of 1. The
            // saved coins value is checked exactly as it stands.
            Play.Life.takeDamage(100, "Enemy", false);   // as an enemy's shot lands
            Harness.UntilShown("Wave: 2");
            Assert.Contains("KillCount: Kills: 2\nAccuracy: Accuracy: " + Mathf.Round(100f * w.shotsHit / w.shotsFired) + "%\nRewardSurvival: Reward: 1", Harness.Screen());
            Assert.Equal("2130706433", Play.Saved(dir, "coins"));
            // Exit leads back to the main menu.
            Harness.Run("press ExitBtn");
            Harness.Until(() => Play.Shown("PlayBtn"), "main menu");
        }
        finally { GameManager.survivalMode = false; }
    }

    [Theory]
    [InlineData("Special Forces Rifle", "Slot1", 10, 12)]
    [InlineData("Battle Rifle", "Slot1", 10, 42)]
    [InlineData("Marksman Rifle", "Slot1", 10, 30)]
    [InlineData("Auto Shotgun", "Slot1", 2, 40)]
    [InlineData("Pump Shotgun", "Slot1", 2, 60)]
    [InlineData("Sniper Rifle", "ScopeBtn", 10, 60)]
    [InlineData("Special Forces Rifle", "Slot2", 10, 15)]
    [InlineData("Special Forces Rifle", "Slot3", 2, 50)]
    public void ShootingPerWeaponClass(string primary, string button, float distance, float damage)
    {
        Play.NewPlayer("Alice", "call Scripts Saving.setValue perk none", "call Scripts Saving.setValue primary \"" + primary + "\"");
        try
        {
            Play.Survival();
            Health target = Play.Target(distance);
            Harness.Run("press " + button);
            // Only the sniper rifle's scope press shows the scope overlay, and it is pressed again
            // after the hit to close it.
            Assert.Equal(button == "ScopeBtn", Play.Shown("Scope"));
            Play.Shoot();
            // The 0.01 slack covers float rounding. The 30 frames after it let any later damage
            // land before the exact check.
            Harness.Until(() => target.health <= 1000 - damage + 0.01f, "damage " + damage);
            Harness.Frames(30);
            Assert.Equal(1000 - damage, target.health, 3);
            if (button == "ScopeBtn") Harness.Run("press ScopeBtn");
            Assert.False(Play.Shown("Scope"));
            bool gun = button != "Slot3";
            // Guns leave a Bullet object near (0, 1.7, distance - 20.4), 0.4 m short of the
            // target's z of distance - 20. The axe leaves none.
            Assert.Equal(gun, UnityEngine.Object.FindObjectsOfType<Bullet>().Any(b => Vector3.Distance(b.transform.position, new Vector3(0, 1.7f, distance - 20.4f)) < 0.5f));
            // With the enemy moved aside, the next shot hits the scene, and a gun leaves a bullet
            // hole.
            target.transform.position = new Vector3(20, 1.8f, 0);
            Play.Shoot();
            Harness.Frames(30);
            Assert.Equal(gun, Play.Shown("BulletHole"));
            if (!gun) return;
            // With the ceiling off and the view tilted up, the shot hits nothing. The clip in the
            // ammo text must still drop by one round, or by three for a burst weapon.
            GameObject.Find("Ceiling").SetActive(false);   // a shot into open sky hits nothing: the round is used and shown
            Harness.Run("look 0 200");
            Assert.True(GameManager.gameShell.localCamera.forward.y > 0.5f);
            Weapon w = Play.Weapons.currentWeapon;
            int left = w.clipAmmo - (w is BurstFireWeapon ? 3 : 1);
            Play.Shoot();
            Harness.Frames(60);
            Assert.Equal(left + "/" + w.ammo, Play.Text(button == "Slot2" ? "Slot2Ammo" : "Slot1Ammo"));
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void Util_PositionsRoundTripWhereTheDecimalSeparatorIsAComma()
    {
        // Values serialized under de-DE, whose decimal separator is a comma, must read back as the
        // same vector and quaternion. The original culture is restored in finally.
        System.Globalization.CultureInfo c = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Assert.Equal(new Vector3(1.25f, 0, -5), Util.deserializeVector3(Util.serializeVector3(new Vector3(1.25f, 0, -5))));
            Assert.Equal(new Quaternion(0.5f, -0.5f, 0, 0.75f), Util.deserializeQuaternion(Util.serializeQuaternion(new Quaternion(0.5f, -0.5f, 0, 0.75f))));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = c; }
    }

    [Fact]
    public void DeletePrefsAndGunControl()
    {
        // NewPlayer signs in and so stores socialID.
        Play.NewPlayer();
        Assert.True(PlayerPrefs.HasKey("socialID"));
        GameObject g = new GameObject("Gun");
        Animator anim = g.AddComponent<Animator>();
        g.AddComponent<AudioSource>();
        g.AddComponent<GunControl>();
        g.AddComponent<DeletePrefs>();
        // One frame lets DeletePrefs remove socialID and socialHash.
        Harness.Frames(1);
        Assert.False(PlayerPrefs.HasKey("socialID") || PlayerPrefs.HasKey("socialHash"));
        // On the gun, R sets one reload trigger and plays one sound. Holding Space sets the
        // "shooting" bool, and releasing it clears the bool.
        Harness.Run("key R");
        Assert.Equal(new[] { "reload" }, anim.triggers);
        Assert.Single(g.GetComponent<AudioSource>().played);
        Harness.Run("key Space down");
        Assert.True(anim.bools["shooting"]);
        Harness.Run("key Space up");
        Assert.False(anim.bools["shooting"]);
    }
}
