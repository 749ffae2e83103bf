/*
 * Shared helpers and end-to-end flows for the menu. Menu.Launch restores the static script state a
 * fresh process would have before Harness starts the game on a save directory. NewPlayer, Says,
 * Saved and the frame and wait helpers build on it. OtherGame runs a second copy of the game as a
 * child process on the same relay and social server, driven by lines written to its standard
 * input. HoldRoom and Post act as another player's client directly on the wire or over HTTP. The
 * tests combine these to follow account, save, store, case, skin editor, friends, room and
 * navigation flows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What the menu tests share: a restart as a new process starts, a new player, messages, the save file.</summary>
static class Menu
{
    /// <summary>Starts the game as a new process would: the scripts' process-wide state as it begins.</summary>
    public static string Launch(string dir = null)
    {
        // These statics outlive a launch in one process. Without the reset, a signed-in flag from
        // an earlier launch would satisfy the sign-in waits at once.
        SocialControl.signedIn = false;
        SocialControl.needsBackup = true;
        SocialControl.userId = "-1";
        GameManager.survivalMode = false;
        // The directory returned here is the one that later Saved and Launch calls take.
        return Harness.Start(dir);
    }

    /// <summary>A new player with the name, on the main menu and signed in.</summary>
    public static string NewPlayer(string name = "Alice")
    {
        string dir = Launch();
        // A new player lands on the name screen, and the name is typed only once it shows.
        Harness.Until(() => Shown("NameInput"), "new player screen");
        Harness.Run("type NameInput " + name, "press StartBtn");
        Harness.UntilShown("Rank: 1");
        // Sign-in can finish after the menu appears, so it is awaited separately.
        Harness.Until(() => SocialControl.signedIn, "signed in");
        return dir;
    }

    /// <summary>Steps simulated frames (at most a minute of them) until the condition holds: for in-game timers.</summary>
    public static void FramesUntil(Func<bool> condition)
    {
        // 3600 frames is the minute from the summary. The condition is asserted again, so a
        // timeout fails instead of passing silently.
        for (int i = 0; i < 3600 && !condition(); i++) Harness.Frames(1);
        Assert.True(condition());
    }

    public static bool Shown(string name) { return Commands.FindObject(name, true) != null; }

    /// <summary>Waits for the message box to show the text, then closes it.</summary>
    public static void Says(string text)
    {
        Harness.UntilShown("Message: " + text);
        // Closes the message box so it does not sit over the controls the next step presses.
        Harness.Run("press OkBtn");
    }

    /// <summary>The entries of data.bin as the file holds them.</summary>
    public static Dictionary<string, string> Saved(string dir)
    {
        string plain = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(dir, "data.bin"))));
        // The trailing "/" would leave an empty piece, so empty pieces are removed. Each piece is
        // split on '=' and keyed by its first part, so a repeated key makes ToDictionary throw.
        return plain.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
    }

    /// <summary>Another player's client holding a room on the relay until disposed; it gives the version this
    /// process's client connected with (which the client keeps to itself).</summary>
    public static TcpClient HoldRoom(string room, string map, string gm)
    {
        // The relay address is "host:port".
        string[] hp = Harness.RelayAddress.Split(':');
        TcpClient c = new TcpClient(hp[0], int.Parse(hp[1]));
        PhotonServer.Wire w = new PhotonServer.Wire();
        // The version is read from a private static, so the holder connects with the same version
        // as this process's client.
        object version = typeof(PhotonNetwork).GetField("gameVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        w.Send(c.GetStream(), new object[] { PhotonServer.Op.Connect, version, "Holder", 0 });
        // Creates the room with map and gm properties, lists both keys, and allows 8 players.
        w.Send(c.GetStream(), new object[] { PhotonServer.Op.CreateRoom, room, new Dictionary<object, object> { { "map", map }, { "gm", gm } },
            new[] { "map", "gm" }, 8, true, true, new Dictionary<object, object>() });
        // Discards every message until the Joined reply arrives, so the room exists before the
        // client is returned.
        while ((byte)w.Receive(c.GetStream())[0] != PhotonServer.Op.Joined) { }
        return c;
    }

    /// <summary>A request to the social server as another player's game makes it.</summary>
    public static string Post(string script, params string[] form)
    {
        var fields = new List<KeyValuePair<string, string>>();
        // The form is key, value pairs, so it needs an even number of strings.
        for (int i = 0; i < form.Length; i += 2) fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
        using HttpClient http = new HttpClient();
        // Blocks on .Result, so the call returns only with the full reply text.
        return http.PostAsync(Harness.SocialUrl + script, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
    }
}

/// <summary>A second copy of the start on the same servers: another player, driven by typed commands.</summary>
sealed class OtherGame : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    /// <summary>
    /// A separate temp data directory keeps the second game's save and prefs apart from this
    /// process's.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public OtherGame()
    {
        ProcessStartInfo si = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        // Starts the game assembly from the test output folder, pointed at the same relay and
        // social server, with its own data directory.
        foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--server", Harness.RelayAddress, "--social", Harness.SocialUrl, "--data", dir })
            si.ArgumentList.Add(a);
        process = Process.Start(si);
        // Output arrives on another thread, so every use of the buffer takes the same lock.
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public void Run(params string[] lines) { foreach (string l in lines) process.StandardInput.WriteLine(l); }

    /// <summary>Asks for the screen until it shows the text.</summary>
    public void UntilShown(string text, double seconds = 60)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            lock (output)
            {
                // A match is only sought in output since the last clear, which follows the
                // previous screen request.
                if (output.ToString().Contains(text)) return;
                // The timeout message carries the last output, to show what the screen held.
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("other game: waited for " + text + "\n" + output);
                output.Clear();
            }
            // Asks the other game to print its screen and then polls again after 100 ms.
            Run("screen");
            Thread.Sleep(100);
        }
    }

    public string Pref(string key)
    {
        // playerprefs.txt is tab-separated, with the key in column 1 and the value in column 2.
        // First throws if the key is missing.
        return File.ReadAllLines(Path.Combine(dir, "playerprefs.txt")).Select(l => l.Split('\t')).First(f => f[1] == key)[2];
    }

    public void Dispose()
    {
        Run("quit");
        // Waits up to 10 seconds for a clean quit before killing the process.
        if (!process.WaitForExit(10000)) process.Kill();
        process.Dispose();
        // A directory still in use is left behind instead of failing disposal.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}

public class MenuTests
{
    [Fact]
    public void NewPlayerGetsAccountSaveAndMainMenu()
    {
        string dir = Menu.Launch();
        Harness.Until(() => Menu.Shown("NameInput"), "new player screen");
        // The social account exists before a name is entered, and its id is stored in prefs.
        Assert.Equal(SocialControl.userId, PlayerPrefs.GetString("socialID"));
        Assert.NotEqual("-1", SocialControl.userId);
        // Start with an empty name keeps the name screen, and no load.bin is written yet.
        Harness.Run("press StartBtn");
        Assert.True(Menu.Shown("NameInput"));
        Assert.False(File.Exists(Path.Combine(dir, "load.bin")));
        Harness.Run("type NameInput Alice", "press StartBtn");
        Harness.UntilShown("Version: v1.7.0");
        Assert.Contains("Rank: 1\n", Harness.Screen());
        // 565 XP is what level 1 needs to reach level 2.
        Assert.Contains("XPRemaining: 565xp", Harness.Screen());
        var saved = Menu.Saved(dir);
        Assert.Equal(("Alice", "1", "0", "Special Forces Rifle"), (saved["name"], saved["level"], saved["xp"], saved["primary"]));
        // load.bin must hold the checksum of the entries just saved.
        Assert.Equal(Saving.generateChecksum(), File.ReadAllText(Path.Combine(dir, "load.bin")));
    }

    [Fact]
    public void ReturningPlayerLoadsSaveAndSignsIn()
    {
        string dir = Menu.NewPlayer();
        Menu.Launch(dir);
        Harness.UntilShown("Rank: 1");
        Harness.Until(() => SocialControl.signedIn, "signed in");
        Assert.Equal("Alice", Saving.getValue("name"));
        // Without load.bin the game treats the player as new, even though data.bin still exists.
        File.Delete(Path.Combine(dir, "load.bin"));
        Menu.Launch(dir);
        Harness.Until(() => Menu.Shown("NameInput"), "new player screen");
        // The main menu's version label must not appear.
        Assert.False(Menu.Shown("Version"));
    }

    [Fact]
    public void ReturningPlayerSignsInToTheStartsOwnSocialServer()
    {
        // The data directory and the script file sit side by side and are used by both runs.
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")), script = dir + ".txt";
        string[] ids = new string[2];
        for (int run = 0; run < 2; run++)
        {
            // Program.Main is called directly, not through Menu.Launch, so the statics are reset
            // here. Commands.Quit is cleared because the previous script's quit left it set.
            SocialControl.signedIn = false;
            SocialControl.userId = "-1";
            Commands.Quit = false;
            // The first run creates the player and the second only starts and quits. Both must
            // sign in.
            File.WriteAllText(script, run == 0 ? "wait 3\ntype NameInput Alice\npress StartBtn\nwait 3\nquit\n" : "wait 3\nquit\n");
            Program.Main(new[] { "--data", dir, "--script", script });
            Assert.True(SocialControl.signedIn);
            ids[run] = SocialControl.userId;
        }
        // The second start must reuse the first run's account, not create a new one.
        Assert.Equal(ids[0], ids[1]);
    }

    [Fact]
    public void SettingsRenameRefusesCensoredWord()
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press SettingsBtn");
        Assert.Contains("InputField: Alice", Harness.Screen());
        Harness.Run("type InputField Badass", "press SaveBtn");
        // A censored name is refused and the saved name stays unchanged.
        Menu.Says("That name is not allowed");
        Assert.Equal("Alice", Menu.Saved(dir)["name"]);
        Harness.Run("type InputField Bob", "press SaveBtn");
        // An accepted name saves and returns to the main menu.
        Assert.True(Menu.Shown("PlayBtn"));
        Assert.Equal("Bob", Menu.Saved(dir)["name"]);
    }

    [Fact]
    public void PrestigeNeedsFullLevel40()
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press PrestigeBtn", "press ConfirmBtn");
        // Two refusals come in turn: a level under 40, then level 40 without enough XP.
        Menu.Says("You must be level 40 to prestige");
        Harness.Run("call Scripts Saving.setValue level 40", "press PrestigeBtn", "press ConfirmBtn");
        Menu.Says("Finish level 40 to prestige");
        // 100000 XP is enough to finish level 40.
        Harness.Run("call Scripts Saving.setValue xp 100000", "press PrestigeBtn", "press ConfirmBtn");
        Harness.UntilShown("Message: You are now prestige 1");
        var saved = Menu.Saved(dir);
        // Prestige resets the level to 1 and the XP to 0, and adds one to prestige.
        Assert.Equal(("1", "0", "1"), (saved["level"], saved["xp"], saved["prestige"]));
        Assert.Contains("Rank: 1\n", Harness.Screen());
    }

    [Fact]
    public void StoreBuysAndEquipsWeaponsAndSkins()
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press StoreBtn", "press \"Pump Shotgun\"");
        // A level-locked weapon cannot be bought at level 1.
        Menu.Says("Unlocks at level 4");
        // The first press on an affordable weapon buys it without equipping it. The second press
        // equips it and saves.
        Harness.Run("press \"Auto Shotgun\"");
        Assert.True(StoreManager.itemByName("Auto Shotgun").owned);
        Assert.Equal("Special Forces Rifle", Saving.getValue("primary"));
        Harness.Run("press \"Auto Shotgun\"");
        Assert.Equal("Auto Shotgun", Menu.Saved(dir)["primary"]);
        Assert.Contains("Auto Shotgun:Stock;,", Menu.Saved(dir)["weapons"]);
        Harness.Run("press WeaponSkinTab", "press \"Pump Shotgun - Gold\"");
        // A skin needs its weapon owned first.
        Menu.Says("You need the Pump Shotgun first");
        // Buys, then equips, the skin. The saved group adds it after Stock.
        Harness.Run("press \"Auto Shotgun - Gold\"", "press \"Auto Shotgun - Gold\"");
        Assert.Equal("Gold", Menu.Saved(dir)["primarySkin"]);
        Assert.Contains("Auto Shotgun:Stock;Gold;,", Menu.Saved(dir)["weapons"]);
        // The small primary image switches to the equipped skin's sprite.
        Assert.Equal("AutoShotgun_Gold", GameObject.Find("PrimarySmall").GetComponent<Image>().sprite.name);
        Harness.Run("press \"Auto Shotgun - Arctic\"");
        // Case-only skins cannot be bought in the store.
        Menu.Says("This item is only found in cases");
        Assert.False(StoreManager.getWeaponSkin("Auto Shotgun", "Arctic").owned);
    }

    static string[] CaseNames()
    {
        // Reads the names on the four case prize banners.
        return Enumerable.Range(0, 4).Select(i => GameObject.Find("CaseItem" + i + "/Banner/ItemName").GetComponent<Text>().text).ToArray();
    }

    /// <summary>
    /// Weapon skins show as "Weapon - Skin", and every other prize by its name.
    /// </summary>
    static string Label(CaseItem c) { return c.type == CaseItem.Type.WeaponSkin ? c.weapon + " - " + c.name : c.name; }

    [Fact]
    public void CaseOpensSpinsAwardsAndRerolls()
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press CasesBtn", "press OpenCasesBtn");
        string[] before = CaseNames();
        CaseItem[] prizes = CaseManager.instance.potItems.ToArray();
        // The banners show the four pot items saved as potItem0 to potItem3.
        Assert.Equal(Enumerable.Range(0, 4).Select(i => Label(CaseItem.parseString(Menu.Saved(dir)["potItem" + i]))), before);
        Assert.Contains("NoVideo: No video available", Harness.Screen());
        // Here this call leaves the banners unchanged.
        Harness.Run("call Scripts CaseManager.rerollPotentialItems");
        Assert.Equal(before, CaseNames());
        Harness.Run("press BuyCasesBtn");
        // Buying plays the case's open animation trigger.
        Assert.Equal("open", Harness.Run("call BuyCases Animator.triggers"));
        Harness.Run("press OpenBtn");
        // The saved case count after one opening.
        Assert.Equal("2130706431", Menu.Saved(dir)["cases"]);
        // Every pot item must appear among the spin's items.
        Assert.All(prizes, p => Assert.Contains(p, CaseManager.instance.caseItems));
        // The prize at index 1 is the one awarded, so it is captured before the spin ends.
        CaseItem won = CaseManager.instance.caseItems[1];
        Menu.FramesUntil(() => Menu.Shown("WinText"));
        // Coins read as "N coin bonus", character skins get " skin" appended, and other prizes use
        // their label.
        string prize = won.type == CaseItem.Type.Coins ? won.quantity + " coin bonus" : Label(won) + (won.type == CaseItem.Type.Skin ? " skin" : "");
        Assert.Contains("WinText: You won a " + prize + "!", Harness.Screen());
        // A coin prize adds its quantity to 2130706432 in the save. Any other prize becomes owned.
        if (won.type == CaseItem.Type.Coins) Assert.Equal((2130706432 + won.quantity).ToString(), Menu.Saved(dir)["coins"]);
        else Assert.True((won.type == CaseItem.Type.WeaponSkin ? StoreManager.getWeaponSkin(won.weapon, won.name) : StoreManager.itemByName(won.name)).owned);
        Harness.Run("press ContinueBtn");
        var saved = Menu.Saved(dir);
        // After Continue, the banners match the pot items just saved.
        Assert.Equal(Enumerable.Range(0, 4).Select(i => Label(CaseItem.parseString(saved["potItem" + i]))), CaseNames());
    }

    /// <summary>Clicks pixel (x, y) of the open 8x8 part.</summary>
    static void Paint(int x, int y)
    {
        // Cells are 35 units wide, starting at (91.2, -290), and +0.5 aims at the cell centre.
        // Paint(3, 4) clicks (213.7, -132.5). Invariant formatting keeps '.' as the decimal point.
        Harness.Run(FormattableString.Invariant($"mouse {91.2 + (x + 0.5) * 35} {-290 + (y + 0.5) * 35}"), "press PaintCanvas");
    }

    /// <summary>Pixel (x, y) of Head - Front in the skin being edited.</summary>
    static Color Head(int x, int y) { return SkinCreator.instance.temp.GetPixel(8 + x, 16 + y); }

    [Fact]
    public void SkinCreatorPaintsUndoesSavesAndUsesSkin()
    {
        Menu.NewPlayer();
        Harness.Run("press StoreBtn", "press Skins2Tab", "press Edit", "press HeadBtn", "press Front");
        Assert.Contains("PartText: Head - Front", Harness.Screen());
        Color before = Head(1, 3);
        // This point on the palette selects red, as the next assertion shows.
        Harness.Run("mouse 408 -115", "press ColorPalette");
        Paint(3, 4);
        Assert.Equal(Color.red, Head(3, 4));
        Harness.Run("press Brush1");
        Paint(1, 2);
        // With Brush1, a click at (1, 2) also colours (1, 3) and (2, 2).
        Assert.Equal(new[] { Color.red, Color.red }, new[] { Head(1, 3), Head(2, 2) });
        Harness.Run("press UndoBtn");
        Assert.Equal(before, Head(1, 3));
        Harness.Run("press RedoBtn");
        Assert.Equal(Color.red, Head(1, 3));
        Harness.Run("press Brush3");
        Paint(1, 2);
        // With Brush3, the clicked pixel becomes white.
        Assert.Equal(Color.white, Head(1, 2));
        Harness.Run("press Color1", "press Brush4");
        Paint(3, 4);
        // Brush4 copies the clicked pixel's colour into the selected colour slot 1.
        Assert.Equal(Color.red, SkinCreator.instance.colors[1]);
        Texture2D big = SkinCreator.instance.sections[0].parts[0].getScaled(16, 16);
        // Scaling to 16x16 doubles the part: pixel (3, 4) lands at (7, 9) and (1, 2) at (2, 4).
        Assert.Equal(new[] { Color.red, Color.white }, new[] { big.GetPixel(7, 9), big.GetPixel(2, 4) });
        Harness.Run("press Brush2");
        Paint(5, 5);
        // With Brush2, a click at (5, 5) also reaches (7, 7).
        Assert.Equal(Color.red, Head(7, 7));
        Harness.Run("press DoneBtn", "press SectionBackBtn", "press SaveBtn");
        // Texture pixel (8, 16) is Head - Front (0, 0), which the saved custom skin holds as red.
        Assert.Equal(Color.red, SkinCreator.getCustomSkin("Custom Skin").getTexture().GetPixel(8, 16));
        Harness.Run("press \"Custom Skin\"");
        Assert.Equal(("Custom Skin", "true"), (Saving.getValue("character"), Saving.getValue("useCustomSkin")));
        // Selecting the custom skin equips it and redraws the small character image from its
        // texture.
        Assert.Equal(Color.red, GameObject.Find("CharacterSmall").GetComponent<Image>().sprite.texture.GetPixel(0, 0));
    }

    [Fact]
    public void FriendsAddAcceptClaimRemove()
    {
        // Two players are made in one directory each. The second stays launched.
        string a = Menu.NewPlayer("Alice");
        string idA = SocialControl.userId;
        string b = Menu.NewPlayer("Bob");
        string idB = SocialControl.userId;
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("FriendCount: Friends: (0/40)");
        Assert.Contains("YourUserID: User ID: " + idB, Harness.Screen());
        Harness.Run("type FriendID " + idB, "press AddBtn");
        // Self-adds and unknown ids are refused before a request is sent.
        Menu.Says("You can't add yourself");
        Harness.Run("type FriendID 99", "press AddBtn");
        Menu.Says("That user does not exist");
        Harness.Run("type FriendID " + idA, "press AddBtn");
        Menu.Says("Friend request sent");

        Menu.Launch(a);
        // Relaunching as the first player shows the pending request on sign-in.
        Menu.Says("You have 1 new friend requests");
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("Status: PENDING");
        Harness.Run("press Accept");
        Menu.Says("Friend request accepted");
        Harness.UntilShown("Status: ONLINE");
        Harness.Run("type FriendID " + idB, "press AddBtn");
        Menu.Says("This player is already your friend");
        Harness.Run("type CodeInput FREECOINS", "press ClaimBtn");
        Menu.Says("You claimed 500 coins");
        // 2130706432 + 500 = 2130706932 in the first player's save.
        Assert.Equal("2130706932", Menu.Saved(a)["coins"]);
        Harness.Run("type CodeInput NOPE", "press ClaimBtn");
        Menu.Says("Invalid code");

        Menu.Launch(b);
        Harness.Until(() => SocialControl.signedIn, "signed in");
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("FriendCount: Friends: (1/40)");
        // The friend's name and rank come from the social server.
        Assert.Contains("FriendName: Alice\nFriendRank: Rank 1", Harness.Screen());
        Harness.Run("press Remove", "press ConfirmDeleteBtn");
        Menu.Says("Friend removed");
        Harness.UntilShown("FriendCount: Friends: (0/40)");
    }

    /// <summary>
    /// Room properties are stored as objects, so each one is cast back to string.
    /// </summary>
    static string Room(string key) { return (string)PhotonNetwork.room.customProperties[key]; }

    [Fact]
    public void QuickPlayJoinsOrCreatesMatchingRoom()
    {
        Menu.NewPlayer();
        Harness.Run("press PlayBtn", "press teamdeathmatch");
        // The map list for team deathmatch does not offer Shipyard.
        Assert.DoesNotContain("MapName: Shipyard", Harness.Screen());
        Harness.Run("press Farm");
        Assert.Contains("FindingText: Finding a game...", Harness.Screen());
        Harness.UntilShown("Waiting for players...");
        Assert.NotNull(GameObject.Find("Farm"));
        // With no room held, quick play creates one with the chosen map and mode and room for 8
        // players.
        Assert.Equal(("Farm", "teamdeathmatch", 8), (Room("map"), Room("gm"), PhotonNetwork.room.maxPlayers));
    }

    [Fact]
    public void RoomBrowserJoinsListedRoomAndCreatesNamedRoom()
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press BrowseBtn");
        Harness.Until(() => Menu.Shown("NewRoomBtn"), "room list");
        using TcpClient other = Menu.HoldRoom("Held", "Farm", "freeforall");
        // The room list is polled, because the lobby learns of the room later.
        Harness.Until(() => PhotonNetwork.GetRoomList().Any(r => r.name == "Held"), "the room in the lobby");
        Harness.Run("press RefreshBtn");
        Assert.Contains("RoomName: Held\nRoomMap: Farm\nRoomPlayers: 1/8\nRoomMode: Free For All", Harness.Screen());
        Harness.Run("press Held", "press JoinBtn");
        Harness.Until(() => GameObject.Find("Farm") != null, "Farm loaded");
        // The joined room holds the holder and this player.
        Assert.Equal(("Held", 2), (PhotonNetwork.room.name, PhotonNetwork.playerList.Length));

        // Relaunching leaves the room, so the browser can be reopened.
        Menu.Launch(dir);
        Harness.Until(() => Menu.Shown("BrowseBtn"), "main menu");
        Harness.Run("press BrowseBtn");
        Harness.Until(() => Menu.Shown("NewRoomBtn"), "room list");
        Harness.Run("press NewRoomBtn", "press CreateBtn");
        Menu.Says("Please enter a room name");
        Harness.Run("type InputField Held", "press CreateBtn");
        // An empty name and the held room's name are both refused.
        Menu.Says("A room with that name already exists");
        // Gamemodes 1, Maps 2 and a slider value of 6 give team deathmatch on Factory with 6
        // players, as checked below.
        Harness.Run("type InputField Arena", "dropdown Gamemodes 1", "dropdown Maps 2", "slider Slider 6");
        Assert.Contains("MaxPlayers: Max players: (6)", Harness.Screen());
        Harness.Run("press CreateBtn");
        Harness.Until(() => GameObject.Find("Factory") != null, "Factory loaded");
        Assert.Equal(("Arena", "Factory", "teamdeathmatch", 6), (PhotonNetwork.room.name, Room("map"), Room("gm"), PhotonNetwork.room.maxPlayers));
    }

    [Fact]
    public void JoinFriendsGameFromFriendsList()
    {
        Menu.NewPlayer("Bob");
        // The second player's hash and id are taken from prefs for the social server calls.
        string hashB = PlayerPrefs.GetString("socialHash"), idB = SocialControl.userId;
        using OtherGame a = new OtherGame();
        // The other game prints NamePrompt on its new-player screen.
        a.UntilShown("NamePrompt");
        a.Run("type NameInput Alice", "press StartBtn");
        a.UntilShown("Rank: 1");
        string idA = a.Pref("socialID");
        // Sends and accepts the friendship directly on the social server.
        Assert.Equal("5", Menu.Post("add-friend.php", "hash", hashB, "userid", idB, "otherid", idA));
        Assert.Equal("5", Menu.Post("accept-friend.php", "hash", a.Pref("socialHash"), "userid", idA, "otherid", idB));
        a.Run("press PlayBtn", "press Farm");
        a.UntilShown("Waiting for players...");
        string[] friend = null;
        // Polls until field 2 of get-friends.php reads "2", which the wait labels as in game. The
        // last reply is kept for the room name in field 4.
        Harness.Until(() => (friend = Menu.Post("get-friends.php", "hash", hashB, "userid", idB).Split(':'))[2] == "2", "Alice in game");
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("Status: IN GAME");
        Harness.Run("press JoinBtn");
        Harness.Until(() => GameObject.Find("Farm") != null, "Farm loaded");
        // Joining through the friends list enters the friend's room, which then holds 2 players.
        Assert.Equal((friend[4], 2), (PhotonNetwork.room.name, PhotonNetwork.playerList.Length));
    }
    [Fact]
    public void SurvivalStartsOfflineInForest()
    {
        Menu.NewPlayer();
        try
        {
            Harness.Run("press SurvivalBtn");
            Harness.UntilShown("TimeLeft: Wave 1");
            Assert.True(PhotonNetwork.offlineMode);
            Assert.NotNull(GameObject.Find("Forest"));
            Harness.UntilShown("Enemies: 2");
            Assert.Contains("local player", Harness.Screen());
            // Survival runs offline in the Forest map and spawns two AI players.
            Harness.Until(() => UnityEngine.Object.FindObjectsOfType<SurvivalAI>().Length == 2, "two AI players");
        }
        finally { GameManager.survivalMode = false; }
    }

    [Fact]
    public void AdsRequestedAndFreeCoinsOnlyWithVideo()
    {
        // Clearing the started flag makes the next launch set up ads again.
        Global.started = false;
        Menu.NewPlayer();
        Assert.Single(Global.bannerView.requests);
        Assert.True(Global.bannerView.visible);
        // The interstitial ad is a private static, so it is read through reflection.
        var popup = (GoogleMobileAds.Api.InterstitialAd)typeof(Global).GetField("popup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.NotEmpty(popup.requests);
        // The free-coins button stays hidden while no video is available.
        Assert.False(Menu.Shown("FreeCoinsBtn"));
        AdColony.videoAvailable = true;
        try
        {
            // Checks again now that a video is available, then presses the button. The zone id
            // must be among the videos shown.
            Harness.Run("call Scripts MainMenu.freeCoinCheck", "press FreeCoinsBtn");
            Assert.Contains(MyV4VC.zoneId, AdColony.shownVideos);
        }
        finally { AdColony.videoAvailable = false; }
    }

    [Fact]
    public void BackAndTwitterLink()
    {
        Menu.NewPlayer();
        Harness.Run("press SettingsBtn", "press BackBtn");
        Assert.True(Menu.Shown("PlayBtn"));
        Assert.False(Menu.Shown("SaveBtn"));
        Harness.Run("press CasesBtn", "press OpenCasesBtn", "press BackBtn", "press BackBtn");
        // Going back from settings, cases and the room browser returns to the main menu each time.
        Assert.Equal("Main", MenuHandler.instance.currentMenu);
        Harness.Run("press BrowseBtn");
        Harness.Until(() => Menu.Shown("NewRoomBtn"), "room list");
        // Back from the new-room form returns to the room list.
        Harness.Run("press NewRoomBtn", "press BackBtn");
        Harness.Until(() => Menu.Shown("NewRoomBtn"), "room list again");
        Harness.Run("press BackBtn");
        // Back from the room list returns to Main, and PhotonNetwork.time reads 0.
        Assert.Equal(("Main", 0.0), (MenuHandler.instance.currentMenu, PhotonNetwork.time));
        // The link button's OpenURL is printed to the console, so standard output is captured.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { Harness.Run("press TwitterBtn"); }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: https://twitter.com/", output.ToString());
    }
}
