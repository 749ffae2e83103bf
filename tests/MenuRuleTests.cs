/*
 * Checks the save, XP, case, store, prestige, code and friend rules by driving the game in-process
 * through the Menu and Harness helpers. Returning writes a save directory by hand and launches on
 * it. With overrides the default entries in Player by key, and Owns reads ownership from
 * StoreManager. Tests that restart call Menu.Launch on the same directory and then wait for a
 * main-menu label, so the scripts have reloaded data.bin before any state is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The rules the menu jobs rest on: the save file, XP and levels, case prizes, store ownership, refusals.</summary>
public class MenuRuleTests
{
    /// <summary>Starts a returning player whose data.bin holds these entries (and a load.bin).</summary>
    static string Returning(params string[] entries)
    {
        // A fresh temp directory per call keeps each returning player's files apart from other
        // runs.
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // data.bin is every entry followed by "/", as UTF-8, in base64. For example {"a=1","b=2"}
        // becomes "a=1/b=2/" before encoding.
        File.WriteAllText(Path.Combine(dir, "data.bin"), Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("", entries.Select(e => e + "/")))));
        // An empty load.bin is still written, because a directory without load.bin sends the game
        // to the new-player screen.
        File.WriteAllText(Path.Combine(dir, "load.bin"), "");
        return Menu.Launch(dir);
    }

    /// <summary>
    /// The default entries of a returning level-5 player. They cover the keys the loader reads,
    /// apart from those a test adds through With.
    /// </summary>
    static readonly string[] Player = { "name=Carol", "level=5", "xp=10", "prestige=0", "primary=Special Forces Rifle", "primarySkin=Stock",
        "secondary=Pistol", "secondarySkin=Stock", "melee=Axe", "equipment=Frag Grenade", "character=Default", "characters=Default," };

    /// <summary>
    /// Drops every Player entry whose key (the text before the first '=') matches a given entry,
    /// then appends the given ones. With("level=") therefore removes "level=5" and adds "level="
    /// with an empty value at the end.
    /// </summary>
    static string[] With(params string[] entries) { return Player.Where(p => !entries.Any(e => e.Split('=')[0] == p.Split('=')[0])).Concat(entries).ToArray(); }

    static bool Owns(string weapon, string skin = null)
    {
        // A null skin asks about the top-level store item. Otherwise it asks about that weapon's
        // skin sub-item.
        return (skin == null ? StoreManager.itemByName(weapon) : StoreManager.getWeaponSkin(weapon, skin)).owned;
    }

    [Fact]
    public void SaveFileIsBase64EntriesWithMd5ChecksumAndLoadsBack()
    {
        string dir = Menu.NewPlayer();
        Saving.setValue("coins", "5");
        Saving.saveGame(false);
        string[] entries = Saving.values.Select(v => v.key + "=" + v.value).ToArray();
        // The file must decode to exactly the in-memory entries, in order, each followed by "/".
        Assert.Equal(string.Join("", entries.Select(e => e + "/")), Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(dir, "data.bin")))));
        // The checksum input is each entry followed by "," plus the fixed suffix.
        // Convert.ToHexString gives the uppercase hex of its MD5.
        string sum = string.Join("", entries.Select(e => e + ",")) + "menu-save-key";
        Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(sum))), File.ReadAllText(Path.Combine(dir, "load.bin")));
        Saving.loadGame(true);
        // Everything comes back but coins, which every load sets to the fixed amount.
        Assert.Equal(entries.Select(e => e == "coins=5" ? "coins=2130706432" : e), Saving.values.Select(v => v.key + "=" + v.value));
    }

    [Fact]
    public void XpStepsLevelUpsAndRankIcons()
    {
        // Gives the XP needed at levels 1, 2, 3 and 11.
        Assert.Equal(new[] { 500, 565, 638, 1697 }, new[] { 1, 2, 3, 11 }.Select(Ranking.xpForLevel));
        // The XP to leave level 1 equals xpForLevel(2), which is 565. At 600 XP the result is 0,
        // not -35.
        Assert.Equal((565, 0), (Ranking.xpToNextLevel(1, 0), Ranking.xpToNextLevel(1, 600)));
        Menu.NewPlayer();
        // checkLevel reaches GameManager.gameShell. The object is made inactive before the
        // component is added, so Unity does not run the component's Awake.
        GameObject shell = new GameObject("Shell");
        shell.SetActive(false);
        GameManager.gameShell = shell.AddComponent<FreeForAll>();
        try
        {
            // Each case is (level, xp, expected level-up, expected level, expected xp). 564 stays
            // one short; exactly 565 moves to level 2 with 0 left; 600 carries 35 over; at level
            // 40 even 1000000 XP gives no level-up.
            foreach (var (level, xp, up, newLevel, newXp) in new[] { (1, 564, false, 1, 564), (1, 565, true, 2, 0), (1, 600, true, 2, 35), (40, 1000000, false, 40, 1000000) })
            {
                Saving.setValue("level", "" + level);
                Saving.setValue("xp", "" + xp);
                Assert.Equal((up, "" + newLevel, "" + newXp), (Ranking.checkLevel(), Saving.getValue("level"), Saving.getValue("xp")));
            }
        }
        finally { GameManager.gameShell = null; }
        // With prestige "0" the icon follows the level (13 gives rank7, 45 gives rank20). A
        // prestige of 2 gives prestige2 whatever the level.
        Assert.Equal(new[] { "rank7", "rank20", "prestige2" }, new[] { ("0", "13"), ("0", "45"), ("2", "5") }.Select(r => Ranking.getRankIcon(r.Item1, r.Item2).name));
    }

    [Theory]
    [InlineData("1,Sniper Rifle,1,", CaseItem.Type.Weapon)]
    [InlineData("2,Gold,1,Pistol", CaseItem.Type.WeaponSkin)]
    [InlineData("3,Zombie,1,", CaseItem.Type.Skin)]
    [InlineData("4,25 Coins,25,", CaseItem.Type.Coins)]
    public void CasePrizeEncodingRoundTrips(string text, CaseItem.Type type)
    {
        // The text is "type,name,quantity,weapon", where type 1 to 4 maps to Weapon, WeaponSkin,
        // Skin and Coins. serialize must rebuild it exactly, including the empty trailing weapon
        // field.
        CaseItem item = CaseItem.parseString(text);
        Assert.Equal(type, item.type);
        Assert.Equal(text, item.serialize());
    }

    [Fact]
    public void CasePrizeRulesAndSavedPrizesSurviveRestart()
    {
        // A type number outside 1 to 4 parses as Coins.
        Assert.Equal(CaseItem.Type.Coins, CaseItem.parseString("9,x,1,").type);
        Assert.Equal("4,25 Coins,25,", CaseItem.createCoins(25).serialize());
        string dir = Menu.NewPlayer();
        // A skin item takes its parent weapon's name as the fourth field.
        Assert.Equal("2,Camo,1,Pistol", CaseItem.fromStoreItem(StoreManager.getWeaponSkin("Pistol", "Camo")).serialize());
        Assert.Contains(StoreManager.getWeaponSkin("Pistol", "Camo"), StoreManager.itemByName("Pistol").subItems);
        // Neither the items under 149 nor 20 random skin draws may include a skin whose weapon is
        // unowned. Top-level items have a null parent.
        Assert.All(StoreManager.notOwnedUnder(149).Concat(Enumerable.Range(0, 20).Select(i => StoreManager.randomNotOwned("WeaponSkin"))), i => Assert.True(i.parent == null || i.parent.owned));
        // The case's pot items are captured before the restart and must reload in the same order.
        string[] prizes = CaseManager.instance.potItems.Select(p => p.serialize()).ToArray();
        Menu.Launch(dir);
        Harness.UntilShown("Rank: 1");
        Assert.Equal(prizes, CaseManager.instance.potItems.Select(p => p.serialize()));
    }

    [Theory]
    [InlineData(CaseItem.Type.Weapon, "Sniper Rifle", "")]
    [InlineData(CaseItem.Type.Skin, "Zombie", "")]
    [InlineData(CaseItem.Type.WeaponSkin, "Camo", "Pistol")]
    [InlineData(CaseItem.Type.Coins, "25 Coins", "")]
    public void CaseAwardIsKeptAfterRestart(CaseItem.Type type, string name, string weapon)
    {
        string dir = Menu.NewPlayer();
        // Opens the case screen and starts a spin.
        Harness.Run("press CasesBtn", "press OpenCasesBtn", "press OpenBtn");
        // The prize at index 1 is replaced while the spin runs. The award checked afterwards is
        // this item.
        CaseManager.instance.caseItems[1] = new CaseItem(type, name, 25, weapon);
        // Sets the private landing field through reflection, because the field is not reachable
        // otherwise.
        typeof(CaseManager).GetField("landing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(CaseManager.instance, 97.1f);
        Menu.FramesUntil(() => Menu.Shown("WinText"));
        // Coin prizes are saved as soon as they are won: 2130706432 + 25 = 2130706457.
        if (type == CaseItem.Type.Coins) Assert.Equal("2130706457", Menu.Saved(dir)["coins"]);
        Menu.Launch(dir);
        Harness.UntilShown("Rank: 1");
        if (type == CaseItem.Type.WeaponSkin) Assert.True(Owns(weapon, name));
        else if (type != CaseItem.Type.Coins) Assert.True(Owns(name));
    }

    [Fact]
    public void OwnershipParsedFromNewFormat()
    {
        // The new weapons format has one "Weapon:Skin;Skin;" group per owned weapon, each followed
        // by ",".
        Returning(With("weapons=Special Forces Rifle:Stock;,Sniper Rifle:Stock;Camo;,Ghost Gun:Gold;,Pistol:Stock;,Axe:Stock;,"));
        Harness.UntilShown("Rank: 5");
        // Camo is listed for the Sniper Rifle and Gold is not. The Pump Shotgun is absent, so it
        // is unowned.
        Assert.Equal((true, true, false, false), (Owns("Sniper Rifle"), Owns("Sniper Rifle", "Camo"), Owns("Sniper Rifle", "Gold"), Owns("Pump Shotgun")));
        Saving.saveGame(true);
        // Saving writes the same group back unchanged.
        Assert.Contains("Sniper Rifle:Stock;Camo;,", Saving.getValue("weapons"));
    }

    [Fact]
    public void OldFormatSaveIsConvertedAndRepaired()
    {
        // This old format lists weapon names only. It also holds an unowned primary skin, a
        // character written without a space, and the melee weapon in the secondary slot.
        string dir = Returning(With("weapons=Special Forces Rifle,Pistol,Sniper Rifle,Axe,", "primarySkin=Gold", "characters=YellowNinja,",
            "character=YellowNinja", "secondary=Axe"));
        Harness.UntilShown("Rank: 5");
        Assert.True(Owns("Sniper Rifle") && Owns("Yellow Ninja"));
        // The store's on-screen item object must also show the converted ownership, not only
        // StoreManager.
        Assert.True(GameObject.Find("Sniper Rifle").transform.GetChild(0).GetComponents<StoreItem>()[0].owned);
        var saved = Menu.Saved(dir);
        Assert.Contains("Sniper Rifle:Stock;", saved["weapons"]);
        // The repairs: the unowned primary skin falls back to Stock, the character name gains its
        // space, and the secondary returns to Pistol.
        Assert.Equal(("Stock", "Yellow Ninja", "Pistol"), (saved["primarySkin"], saved["character"], Saving.getValue("secondary")));
    }

    [Theory]
    [InlineData("level=", "xp", "0")]
    [InlineData("melee=", "melee", "Axe")]
    [InlineData("perk=", "perk", "Hollow Points")]
    public void SaveMissingEntryGetsDefault(string missing, string key, string value)
    {
        // The tested key is present with an empty value. An empty level leaves xp at "0".
        string dir = Returning(With("weapons=Special Forces Rifle:Stock;,Pistol:Stock;,Axe:Stock;,", missing));
        // The version label marks the main menu as loaded.
        Harness.UntilShown("Version: v1.7.0");
        Saving.saveGame(false);
        Assert.Equal(value, Menu.Saved(dir)[key]);
    }

    [Fact]
    public void StorePricesLevelsAndEquipRules()
    {
        Menu.NewPlayer();
        Harness.Run("press StoreBtn");
        // A store entry's cost line shows Equipped, Owned, a coin price or a level lock.
        Assert.Contains("Name: Special Forces Rifle\nCost: Equipped\nName: Training Rifle\nCost: Owned", Harness.Screen());
        Assert.Contains("Name: Auto Shotgun\nCost: 130 Coins\nName: Pump Shotgun\nCost: Level 4", Harness.Screen());
        // A new player owns the Hollow Points perk, but not Lightweight.
        Assert.Equal((true, false), (Owns("Hollow Points"), Owns("Lightweight")));
        // The first press on the skin buys it and the second equips it.
        Harness.Run("press WeaponSkinTab", "press \"Special Forces Rifle - Camo\"", "press \"Special Forces Rifle - Camo\"");
        Assert.Equal("Camo", Saving.getValue("primarySkin"));
        // Equipping another primary resets the primary skin to Stock.
        Harness.Run("press PrimaryTab", "press \"Training Rifle\"");
        Assert.Equal(("Training Rifle", "Stock"), (Saving.getValue("primary"), Saving.getValue("primarySkin")));
    }

    [Fact]
    public void CensoredWordInRoomNameIsMasked()
    {
        Menu.NewPlayer();
        Harness.Run("press BrowseBtn");
        Harness.Until(() => Menu.Shown("NewRoomBtn"), "room list");
        // Uses the third map in the Maps dropdown. The censored part of the room name is masked
        // with one asterisk per letter, as "****down" shows.
        Harness.Run("press NewRoomBtn", "type InputField hoedown", "dropdown Maps 3", "press CreateBtn");
        Harness.Until(() => PhotonNetwork.room != null, "room created");
        Assert.Equal(("****down", "ShipYard"), (PhotonNetwork.room.name, PhotonNetwork.room.customProperties["map"]));
    }

    [Fact]
    public void PrestigeCapsAtTenAndResetsPerks()
    {
        string dir = Menu.NewPlayer();
        Saving.setValue("level", "40");
        Saving.setValue("xp", "100000");
        Saving.setValue("perk", "Lightweight");
        // Marks a second perk as owned, so the reset has something to remove.
        StoreManager.itemByName("Lightweight").owned = true;
        Harness.Run("press PrestigeBtn", "press ConfirmBtn");
        Menu.Says("You are now prestige 1");
        // Prestige removes bought perks and sets the saved perk back to Hollow Points.
        Assert.Equal((false, true, "Hollow Points"), (Owns("Lightweight"), Owns("Hollow Points"), Menu.Saved(dir)["perk"]));
        Saving.setValue("level", "40");
        Saving.setValue("xp", "100000");
        // At prestige 10 the request is refused and the level stays 40.
        Saving.setValue("prestige", "10");
        Harness.Run("press PrestigeBtn", "press ConfirmBtn");
        Menu.Says("You have reached the highest prestige");
        Assert.Equal("40", Saving.getValue("level"));
    }

    [Theory]
    [InlineData("FREESKIN", "You claimed a Pistol - Gold", "Pistol", "Gold")]
    [InlineData("FREEGUN", "You claimed a Sniper Rifle", "Sniper Rifle", null)]
    public void ClaimedCodeGivesItsItem(string code, string message, string weapon, string skin)
    {
        string dir = Menu.NewPlayer();
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("FriendCount: Friends: (0/40)");
        // The friends screen holds the code box.
        Harness.Run("type CodeInput " + code, "press ClaimBtn");
        Menu.Says(message);
        Assert.True(Owns(weapon, skin));
        // The claimed item is saved in the new weapons format, with Stock always first.
        Assert.Contains(weapon + ":Stock;" + (skin == null ? "" : skin + ";") + ",", Menu.Saved(dir)["weapons"]);
    }

    [Fact]
    public void FullFriendsListRefusesAnother()
    {
        Menu.NewPlayer();
        Harness.Run("press FriendsBtn");
        Harness.UntilShown("FriendCount: Friends: (0/40)");
        // Fills the list to 40 directly, without the server.
        for (int i = 0; i < 40; i++) SocialControl.instance.friends.Add(new Friend(1000 + i, "", 1, "F" + i, "", 0, 1));
        // Tries to add a 41st friend.
        Harness.Run("type FriendID 1", "press AddBtn");
        Menu.Says("Your friends list is full");
    }

    [Fact]
    public void FriendSeesNameBackedUpAfterMatch()
    {
        Menu.NewPlayer("Alice");
        // A match is joined and left, after which the name is backed up to the social server.
        Harness.Run("press PlayBtn", "press Farm");
        Harness.UntilShown("Waiting for players...");
        Harness.Run("press MenuBtn", "press LeaveBtn");
        Harness.UntilShown("Rank: 1");
        // create-user.php returns fields split by ':', used here as id in field 0 and hash in
        // field 1.
        string[] friend = Menu.Post("create-user.php").Split(':');
        Assert.Equal("5", Menu.Post("add-friend.php", "hash", friend[1], "userid", friend[0], "otherid", SocialControl.userId));
        // Polls, because the backup reaches the server later. Field 3 of get-friends.php is the
        // friend's name.
        Harness.Until(() => Menu.Post("get-friends.php", "hash", friend[1], "userid", friend[0]).Split(':')[3] == "Alice", "Alice's name backed up");
    }
}
