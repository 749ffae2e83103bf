/*
 * Builds the menu scene's object tree in code. Build first puts the script components on
 * "Scripts", then creates the camera, the store catalog objects, the menu player model and a
 * Canvas whose "Menus" child gets one panel per menu. Each panel helper receives the component
 * instances made at the start. It stores its panels, buttons and texts in their fields and wires
 * button clicks to their methods through lambdas, so the components must exist before any helper
 * runs. The static tables below drive the loops that create store items, skins, mode buttons and
 * skin-editor panels. RegisterPrefabs is a separate entry point that registers factories for the
 * list entries, with children added in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using B = Build;

/// <summary>
/// The menu scene (index 0): what the menu scripts look up by name, child index, component and field: "Scripts"
/// (Util, StoreManager, Saving, MainMenu, CaseManager, MenuHandler, SkinCreator, SocialControl, Global), the store
/// catalog, the menu player model, and the "Canvas" with "Menus" (one panel per menu name), the top bar, the social
/// loading overlay and the message box. Plain placeholder values, blank art.
/// </summary>
public static class MenuScene
{
    /// <summary>The store catalog: name, type, cost, level it unlocks at. Weapon names are the match scene's
    /// (MatchPrefabs.Guns); Saving's defaults for a new player are all here.</summary>
    static readonly (string name, string type, int cost, int level)[] Catalog =
    {
        ("Special Forces Rifle", "Primary", 0, 1),    // automatic
        ("Training Rifle", "Primary", 0, 1),          // automatic
        ("Battle Rifle", "Primary", 120, 3),          // burst
        ("Marksman Rifle", "Primary", 100, 1),        // semi-automatic
        ("Auto Shotgun", "Primary", 130, 1),          // automatic shotgun
        ("Pump Shotgun", "Primary", 90, 4),           // semi-automatic shotgun
        ("Sniper Rifle", "Primary", 145, 6),          // sniper
        ("Pistol", "Secondary", 0, 1),
        ("Axe", "Melee", 0, 1),
        ("Frag Grenade", "Equipment", 0, 1),
        ("Flashbang", "Equipment", 60, 2),
        ("Hollow Points", "Perk", 0, 1), ("Lightweight", "Perk", 0, 3), ("Steady Aim", "Perk", 0, 5),
        ("Extended Mags", "Perk", 0, 8), ("Extra Equipment", "Perk", 0, 12), ("Juggernaut", "Perk", 0, 15),
        ("Blast Shield", "Perk", 0, 20), ("Martyrdom", "Perk", 0, 25),
        ("Default", "Skins2", 0, 1), ("Yellow Ninja", "Skins2", 100, 1), ("Soldier", "Skins2", 80, 1), ("Zombie", "Skins2", 120, 5),
    };

    /// <summary>Weapon skins every gun (not grenades) carries in the store: name, cost, found only in cases.</summary>
    static readonly (string name, int cost, bool caseOnly)[] Skins = { ("Gold", 100, false), ("Camo", 50, false), ("Arctic", 120, true) };

    /// <summary>Store tabs: label and the type populateContent lists.</summary>
    static readonly string[] StoreTypes = { "Primary", "Secondary", "Melee", "Equipment", "Perk", "Skins2", "WeaponSkin" };

    /// <summary>
    /// Modes and ModeNames are parallel: PickMap names button i after Modes[i] and labels it
    /// ModeNames[i], so both arrays must keep the same length and order.
    /// </summary>
    static readonly string[] Modes = { "freeforall", "teamdeathmatch", "infected" };
    static readonly string[] ModeNames = { "Free For All", "Team Deathmatch", "Infected" };
    /// <summary>
    /// Only fills the CreateRoom "Maps" dropdown's starting options; PickMap does not use it.
    /// </summary>
    static readonly string[] FfaMaps = { "Warehouse", "Sandstorm", "Factory", "Shipyard", "Farm", "Forest" };

    /// <summary>
    /// Every section lists six part names, and the names repeat across sections ("Front", "Right",
    /// "Left", "Back" appear in each). SkinEditor tells the parts apart only by the panel they sit
    /// under.
    /// </summary>
    static readonly (string section, string[] parts)[] SkinParts =
    {
        ("Head", new[] { "Front", "Right", "Left", "Top", "Bottom", "Back" }),
        ("Body", new[] { "Front", "Right", "Left", "Top", "Bottom", "Back" }),
        ("Arms", new[] { "Front", "Right", "Left", "Shoulder", "Hand", "Back" }),
        ("Legs", new[] { "Front", "Right", "Left", "Back", "Top", "Foot" }),
    };

    /// <summary>
    /// The menu panels are created under Canvas/Menus in the order of the P calls below, starting
    /// with Main and ending with FindGame. Everything else sits at the scene root or directly under
    /// Canvas.
    /// </summary>
    public static void Build()
    {
        // The scripts first, so their Awake and Start run first (Util.Start sets the instance Saving.Start may use).
        GameObject scripts = B.Obj("Scripts");
        Util util = scripts.AddComponent<Util>();
        StoreManager store = scripts.AddComponent<StoreManager>();
        SocialControl social = scripts.AddComponent<SocialControl>();
        // Set right after AddComponent, so this value is already in place when the component's
        // Start runs later.
        social.mainMenu = true;
        Saving saving = scripts.AddComponent<Saving>();
        // Saving gets its key here, before any of the menu buttons that call into it exist.
        saving.key = "menu-save-key";
        MainMenu mainMenu = scripts.AddComponent<MainMenu>();
        CaseManager cases = scripts.AddComponent<CaseManager>();
        MenuHandler menu = scripts.AddComponent<MenuHandler>();
        SkinCreator skin = scripts.AddComponent<SkinCreator>();
        scripts.AddComponent<Global>();

        // Starts at the same point as SkinCreator's defaultPos set in SkinEditor. That method also
        // hands this transform to the skin creator as its camera to move.
        GameObject cam = B.Obj("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 1, -10);

        // Catalog_ and PlayerMenu both walk the same Catalog table, one for the store objects and
        // one for the weapons on the model.
        Catalog_();
        PlayerMenu(menu, skin);

        GameObject canvasGo = B.Ui("Canvas");
        // The skin creator keeps this Canvas component in mainCanvas, taken from the same object
        // that becomes the parent of all menu panels.
        skin.mainCanvas = canvasGo.AddComponent<Canvas>();
        Transform canvas = canvasGo.transform;
        Transform menus = B.Ui("Menus", canvas).transform;
        Main(P("Main", menus), menu, mainMenu, social);
        NewPlayer(P("NewPlayer", menus), saving);
        B.Text("LoadingText", P("Loading", menus), "Loading...");
        Settings(P("Settings", menus), menu);
        Store(P("Store", menus), menu, store);
        Cases(P("Cases", menus), menu);
        Case(P("Case", menus), menu, cases);
        SkinEditor(P("SkinCreator", menus), menu, skin, cam.transform);
        Friends(P("Friends", menus), menu, social);
        RoomList(P("RoomList", menus), menu);
        CreateRoom(P("CreateRoom", menus), menu);
        PickMap(P("PickMap", menus), menu);
        Transform find = P("FindGame", menus);
        B.Text("FindingText", find, "Finding a game...");
        // Leaves the matchmaking session with PhotonNetwork.Disconnect before returning to the
        // Main panel.
        B.Button("CancelBtn", find, "Cancel", () => { PhotonNetwork.Disconnect(); menu.openMenu("Main"); });

        Transform top = B.Ui("TopBar", canvas).transform;
        B.Text("CoinsLabel", top, "Coins:");
        B.Text("Balance", top, "0");
        // Starts hidden; SocialControl keeps the reference in its loading field.
        social.loading = B.Ui("SocialLoading", canvas, false);
        B.Text("SocialLoadingText", social.loading.transform, "Please wait...");
        GameObject box = B.Ui("MessageBox", canvas, false);
        util.messageBox = box;
        B.Image("Background", box.transform);
        B.Text("Message", box.transform);
        B.Button("OkBtn", box.transform, "OK", () => box.SetActive(false));
    }

    /// <summary>
    /// Creates a named panel under Menus and returns its transform, so the helpers can add children
    /// to it directly.
    /// </summary>
    static Transform P(string name, Transform menus) { return B.Ui(name, menus).transform; }

    // ---- catalog and menu player ----

    static void Catalog_()
    {
        // Store items live under their own root object "StoreItems", outside the Canvas.
        Transform root = B.Obj("StoreItems").transform;
        foreach (var c in Catalog)
        {
            GameObject go = B.Obj(c.name, root);
            // Four types count as weapons and get a StoreWeapon; "Perk" and "Skins2" entries get a
            // plain StoreItem. For example, "Flashbang" (Equipment) becomes a StoreWeapon, while
            // "Juggernaut" (Perk) does not.
            bool weapon = c.type == "Primary" || c.type == "Secondary" || c.type == "Melee" || c.type == "Equipment";
            StoreItem item = weapon ? go.AddComponent<StoreWeapon>() : go.AddComponent<StoreItem>();
            item.name = c.name;
            item.type = c.type;
            item.cost = c.cost;
            item.levelUnlocked = c.level;
            // True only for levels above 1. "Battle Rifle" (level 3) is level-unlockable;
            // "Marksman Rifle" (level 1, cost 100) is not, even though it costs coins.
            item.levelUnlockable = c.level > 1;
            // Type then name, e.g. "Secondary Pistol" for the pistol entry.
            item.desc = c.type + " " + c.name;
            if (!weapon) continue;
            // Saving reads the skins off the weapon's first child (a grenade's holds none).
            GameObject skins = B.Obj("Skins", go.transform);
            // Equipment gets the "Skins" child but stops here, so a grenade's skins object holds
            // no items.
            if (c.type == "Equipment") continue;
            // All three skin items go on the same "Skins" object as separate components, each
            // pointing back to its weapon through parent. Only "Arctic" is marked as a case item.
            foreach (var s in Skins)
            {
                StoreItem si = skins.AddComponent<StoreItem>();
                si.name = s.name;
                si.type = "WeaponSkin";
                si.cost = s.cost;
                si.caseItem = s.caseOnly;
                si.parent = item;
            }
        }
    }

    /// <summary>The model on the main menu: Body(0) holds the Armature chain and the Mesh (child 1, the skin's
    /// renderer); Chest/r_arm/Forearm/Hand holds "&lt;primary&gt;2" for every primary, with its WeaponSkins.</summary>
    static void PlayerMenu(MenuHandler menu, SkinCreator skin)
    {
        // Builds the path PlayerMenu/Body/Armature/Hips/Spine/Chest/r_arm/Forearm/Hand one level
        // at a time, with t moving down the chain.
        Transform pm = B.Obj("PlayerMenu").transform;
        Transform body = B.Obj("Body", pm).transform;
        Transform t = body;
        foreach (string n in new[] { "Armature", "Hips", "Spine", "Chest" }) t = B.Obj(n, t).transform;
        Transform hand = B.Obj("Hand", B.Obj("Forearm", B.Obj("r_arm", t).transform).transform).transform;
        // Mesh is created after Armature, which is why it lands as Body's second child.
        skin.renderer = B.Obj("Mesh", body).AddComponent<SkinnedMeshRenderer>();
        foreach (var c in Catalog)
        {
            if (c.type != "Primary") continue;
            // Each primary gets a hidden copy under the hand with "2" added to its name, e.g.
            // "Sniper Rifle2".
            GameObject gun = B.Obj(c.name + "2", hand, false);
            foreach (string s in new[] { "Stock", "Gold", "Camo", "Arctic" })
            {
                WeaponSkin ws = gun.AddComponent<WeaponSkin>();
                ws.name = s;
                // The texture name drops the spaces and adds the skin, e.g. "Sniper Rifle" with
                // "Gold" loads "SniperRifle_Gold". "Stock" is a fourth skin that the store's Skins
                // table does not list.
                ws.texture = Resources.Load<Texture>(c.name.Replace(" ", "") + "_" + s);
            }
            B.Obj("Gun", gun.transform).AddComponent<MeshRenderer>();
            // The muzzle flash starts hidden, while the "Gun" renderer is active.
            B.Obj("MuzzleFlash", gun.transform, false).AddComponent<MeshRenderer>();
        }
    }

    // ---- menus ----

    static void Main(Transform p, MenuHandler menu, MainMenu mainMenu, SocialControl social)
    {
        B.Text("Version", p, "");
        B.Text("RankLabel", p, "Rank");
        B.Text("Rank", p, "");
        B.Image("RankIcon", p);
        B.Text("XPRemaining", p, "");
        // The XP bar starts with zero width and a fixed height of 37.18.
        B.Rect("XPBar", p, 0, 0, 0, 37.18f).gameObject.AddComponent<Image>();
        B.Button("PlayBtn", p, "Quick Play", () => menu.openMenu("PickMap"));
        B.Button("BrowseBtn", p, "Browse Rooms", () => menu.openMenu("RoomList"));
        B.Button("SurvivalBtn", p, "Survival", () => menu.startSurvival());
        // Opening the store also fills its list with the "Primary" tab right away, through the
        // StoreManager instance rather than the local store variable.
        B.Button("StoreBtn", p, "Store", () => { menu.openMenu("Store"); StoreManager.instance.populateContent("Primary"); });
        B.Button("CasesBtn", p, "Cases", () => menu.openMenu("Cases"));
        // The friends button carries a hidden "Requests" badge with a count text. SocialControl
        // gets both the button and the badge.
        Button friends = B.Button("FriendsBtn", p, "Friends", () => social.loadFriendsListUI());
        social.friendsBtn = friends.gameObject;
        social.requests = B.Image("Requests", friends.transform, false).gameObject;
        B.Text("RequestCount", social.requests.transform, "0");
        B.Button("SettingsBtn", p, "Settings", () => menu.openMenu("Settings"));
        B.Button("TwitterBtn", p, "Twitter", () => menu.openTwitter());
        // Starts hidden; when clicked it asks AdColony to show a video ad for the zone id kept in
        // MyV4VC.
        mainMenu.freeCoinsBtn = B.Button("FreeCoinsBtn", p, "Free Coins", () => AdColony.ShowVideoAd(MyV4VC.zoneId), false).gameObject;
        // The confirmation stays hidden until PrestigeBtn shows it. Confirm hides it and then
        // calls prestige; Cancel only hides it.
        GameObject confirm = B.Ui("PrestigeConfirmation", p, false);
        menu.prestigeConfirmation = confirm;
        B.Button("PrestigeBtn", p, "Prestige", () => confirm.SetActive(true));
        B.Text("PrestigeText", confirm.transform, "Prestige? Your level goes back to 1.");
        B.Button("ConfirmBtn", confirm.transform, "Prestige", () => { confirm.SetActive(false); menu.prestige(); });
        B.Button("CancelBtn", confirm.transform, "Cancel", () => confirm.SetActive(false));
    }

    static void NewPlayer(Transform p, Saving saving)
    {
        B.Text("NamePrompt", p, "Choose a name");
        InputField name = B.Input("NameInput", p);
        // The lambda captures the InputField itself, so newGame reads whatever name is typed at
        // the moment of the click.
        B.Button("StartBtn", p, "Start", () => saving.newGame(name));
    }

    static void Settings(Transform p, MenuHandler menu)
    {
        B.Text("NameLabel", p, "Name");
        B.Input("InputField", p);
        B.Button("SaveBtn", p, "Save", () => menu.saveSettings());
        Transform langs = B.Ui("Languages", p).transform;
        // foreach gives each iteration its own lang, so every button sets its own language.
        // onLoad("Settings") then reloads the panel in that language.
        foreach (string lang in Localization.languages)
            B.Button(lang, langs, lang, () => { Localization.language = lang; menu.onLoad("Settings"); });
        B.Button("BackBtn", p, "Back", () => menu.back());
    }

    static void Store(Transform p, MenuHandler menu, StoreManager store)
    {
        // Six small images, one named "CharacterSmall"; "Character" is not one of the StoreTypes
        // tabs.
        foreach (string s in new[] { "Primary", "Secondary", "Melee", "Equipment", "Perk", "Character" }) B.Image(s + "Small", p);
        // One tab per StoreTypes entry, including "WeaponSkin", which lists the skin items that
        // Catalog_ creates under each gun.
        foreach (string type in StoreTypes) B.Button(type + "Tab", p, type, () => store.populateContent(type));
        B.Rect("StoreContent", p, 0, 0, 600, 20);
        B.Button("BackBtn", p, "Back", () => menu.openMenu("Main"));
    }

    static void Cases(Transform p, MenuHandler menu)
    {
        B.Text("CaseBalance2", p, "");
        B.Button("OpenCasesBtn", p, "Open Cases", () => menu.openMenu("Case"));
        B.Button("BackBtn", p, "Back", () => menu.openMenu("Main"));
    }

    /// <summary>The case screen: the prompt with the four prizes ("CaseItems") and the buy area (children 5 and 6:
    /// video reroll and no-video note), the spinning strip (CaseAction child 0), the win panel, the buy dialog.</summary>
    static void Case(Transform p, MenuHandler menu, CaseManager cm)
    {
        Transform prompt = B.Ui("CasePrompt", p).transform;
        cm.casePrompt = prompt.gameObject;
        B.Text("CaseText", prompt, "");
        Transform items = B.Ui("CaseItems", prompt).transform;
        for (int i = 0; i < 4; i++)
        {
            Transform slot = B.Image("CaseItem" + i, items).transform;
            // Written by index, so CaseManager's potItemsObjs must already hold at least four
            // elements, or this throws IndexOutOfRangeException.
            cm.potItemsObjs[i] = slot;
            B.Image("Icon", slot);
            B.Text("ItemName", B.Image("Banner", slot).transform, "");
        }
        // Children are added in the order OpenBtn, BuyCasesBtn, RerollLabel, Divider, Frame,
        // RerollBtn, NoVideo, so the reroll button is index 5 and the no-video note index 6.
        Transform bottom = B.Ui("CaseBottom", prompt).transform;
        cm.caseBottom = bottom.gameObject;
        B.Button("OpenBtn", bottom, "Open Case", () => cm.openCase());
        B.Button("BuyCasesBtn", bottom, "Buy Cases", () => cm.openBuyCases());
        B.Text("RerollLabel", bottom, "Reroll the prizes");
        B.Image("Divider", bottom);
        B.Image("Frame", bottom);
        // The reroll button starts hidden, while the no-video note below it starts shown.
        B.Button("RerollBtn", bottom, "Watch a video to reroll", () => cm.rerollPotentialItems(), false);
        B.Text("NoVideo", bottom, "No video available");

        // Hidden until a case is opened; its first child, "Strip" (1428 by 119), is the spinning
        // row.
        cm.caseAction = B.Ui("CaseAction", p, false);
        B.Rect("Strip", cm.caseAction.transform, 0, 0, 1428, 119);
        B.Image("Marker", cm.caseAction.transform);

        // The win panel starts hidden, and Continue hands control back to continueDialogue.
        cm.caseWin = B.Ui("CaseWin", p, false);
        B.Image("Prize", cm.caseWin.transform);
        B.Text("WinText", cm.caseWin.transform, "");
        B.Button("ContinueBtn", cm.caseWin.transform, "Continue", () => cm.continueDialogue());

        // Kept on CaseManager as backButton, while its click goes back through MenuHandler.
        cm.backButton = B.Button("BackBtn", p, "Back", () => menu.back()).gameObject;
        // Moved in and out of view by its animation ("open"/"close" triggers).
        cm.buyCases = B.Ui("BuyCases", p);
        cm.buyCases.AddComponent<Animator>();
        B.Text("BuyCasesText", cm.buyCases.transform, "More cases: 5 for 100 coins");
        B.Button("CloseBuyBtn", cm.buyCases.transform, "Close", () => cm.closeBuyCases());
    }

    /// <summary>The skin creator: section buttons ("Sections", partsBtn), one inactive panel per section with a
    /// button per part, and the part editor (canvas, palette, 4 colours, 5 brushes, undo, redo).</summary>
    static void SkinEditor(Transform p, MenuHandler menu, SkinCreator sc, Transform cam)
    {
        // The five positions are camera targets, moving closer for detail views: z -10 by default,
        // -5 for the full body, -2 for the head and -2.5 for body and legs.
        sc.camera = cam;
        sc.defaultPos = new Vector3(0, 1, -10);
        sc.fullBodyPos = new Vector3(0, 1, -5);
        sc.headPos = new Vector3(0, 1.6f, -2);
        sc.bodyPos = new Vector3(0, 1, -2.5f);
        sc.legsPos = new Vector3(0, 0.4f, -2.5f);
        sc.partText = B.Text("PartText", p, "Select a Part");
        Transform sections = B.Ui("Sections", p).transform;
        sc.partsBtn = sections;
        foreach (var s in SkinParts)
        {
            // Each section panel starts hidden. Its button passes the panel captured in this
            // iteration to openSection.
            Transform panel = B.Ui(s.section, p, false).transform;
            B.Button(s.section + "Btn", sections, s.section, () => sc.openSection(panel));
            foreach (string part in s.parts)
            {
                Transform pt = B.Button(part, panel, null).transform;
                // pt is declared inside the loop, so each part button passes its own transform to
                // openPart.
                pt.GetComponent<Button>().onClick.AddListener(() => sc.openPart(pt));
            }
            // Back hides this section's panel, shows the section buttons again and returns the
            // camera to the full-body view.
            B.Button("SectionBackBtn", panel, "Back", () => { panel.gameObject.SetActive(false); sections.gameObject.SetActive(true); sc.viewFullBody(); });
        }
        Transform edit = B.Ui("EditPart", p, false).transform;
        sc.editPart = edit;
        // The paint canvas and palette are both 280 by 280 and sit side by side at the same
        // height. Each is made clickable by adding a Button.
        sc.canvas = B.Rect("PaintCanvas", edit, 91.2f, -290, 280, 280);
        sc.canvas.gameObject.AddComponent<Image>();
        sc.canvas.gameObject.AddComponent<Button>().onClick.AddListener(() => sc.clickCanvas());
        sc.colorPalette = B.Rect("ColorPalette", edit, 400, -290, 280, 280);
        sc.colorPalette.gameObject.AddComponent<Image>().sprite = Palette();
        sc.colorPalette.gameObject.AddComponent<Button>().onClick.AddListener(() => sc.clickColorPalette());
        Transform colors = B.Ui("Colors", edit).transform;
        for (int i = 0; i < 4; i++)
        {
            Transform c = B.Button("Color" + i, colors, null).transform;
            // Each colour button gets two Outline components, added one after the other.
            c.gameObject.AddComponent<Outline>();
            c.gameObject.AddComponent<Outline>();
            // c is declared inside the loop, so each click passes that button's own transform to
            // selectColorIndex.
            c.GetComponent<Button>().onClick.AddListener(() => sc.selectColorIndex(c));
        }
        string[] brushes = { "Pencil", "Brush", "Fill", "Eraser", "Eyedropper" };
        for (int i = 0; i < brushes.Length; i++)
        {
            // Copies the loop index first: a lambda capturing i itself would see the final value 5
            // for every brush. Brush "Fill" therefore passes 2.
            int type = i;
            B.Button("Brush" + i, edit, brushes[i], () => sc.setBrush(type));
        }
        // The Image components of Undo and Redo are kept so their sprites can switch between the
        // enabled and disabled sprites loaded below.
        sc.undoBtn = B.Button("UndoBtn", edit, "Undo", () => sc.undo()).GetComponent<Image>();
        sc.redoBtn = B.Button("RedoBtn", edit, "Redo", () => sc.redo()).GetComponent<Image>();
        sc.undoSprite = Resources.Load<Sprite>("Undo");
        sc.redoSprite = Resources.Load<Sprite>("Redo");
        sc.undoDisabled = Resources.Load<Sprite>("UndoDisabled");
        sc.redoDisabled = Resources.Load<Sprite>("RedoDisabled");
        // Done calls closePart first and then hides the editor panel.
        B.Button("DoneBtn", edit, "Done", () => { sc.closePart(); edit.gameObject.SetActive(false); });
        B.Button("SaveBtn", p, "Save", () => sc.save());
        B.Button("BackBtn", p, "Back", () => menu.back());
    }

    /// <summary>A 32x32 palette: eight colour stripes of four pixels, full in the top half and darker below.</summary>
    static Sprite Palette()
    {
        // Eight colours for 32 columns: column x uses stripe x/4. For example, x = 13 gives index
        // 3, green.
        Color[] stripes = { Color.red, new Color(1, 0.5f, 0), Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta, Color.black };
        Texture2D tex = new Texture2D(32, 32);
        for (int x = 0; x < 32; x++)
            for (int y = 0; y < 32; y++)
                {
                Color c = stripes[x / 4];
                // Rows 16 and up keep the full colour; lower rows halve each channel, so green
                // (0,1,0) becomes (0,0.5,0). Texture row 0 is the bottom, so the dark half is the
                // lower one.
                tex.SetPixel(x, y, y >= 16 ? c : new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f));
            }
        // Apply uploads the SetPixel changes to the texture before the sprite is made from it.
        tex.Apply();
        // The sprite covers the whole 32 by 32 texture, with its pivot at the bottom-left corner.
        return Sprite.Create(tex, new Rect(0, 0, 32, 32), Vector2.zero);
    }

    static void Friends(Transform p, MenuHandler menu, SocialControl social)
    {
        B.Text("FriendCount", p, "");
        B.Text("YourUserID", p, "");
        Transform window = B.Ui("FriendWindow", p).transform;
        // The friends list and the requests list each get a 412-wide content area inside their own
        // tab under FriendWindow.
        B.Rect("FriendContent", B.Ui("FriendsTab", window).transform, 0, 0, 412, 100);
        B.Rect("RequestContent", B.Ui("RequestsTab", window).transform, 0, 0, 412, 100);
        B.Input("FriendID", p);
        B.Button("AddBtn", p, "Add Friend", () => social.addFriend());
        InputField code = B.Input("CodeInput", p);
        // The code field is captured like the name field in NewPlayer, so checkCode gets the field
        // and reads its text at click time.
        B.Button("ClaimBtn", p, "Claim Code", () => social.checkCode(code));
        GameObject del = B.Ui("DeleteFriendWindow", p, false);
        social.deleteFriendWindow = del;
        B.Text("DeleteFriendQuestion", del.transform, "Remove this friend?");
        B.Text("DeleteFriendName", del.transform, "");
        // Confirm hides the window before calling removeFriend; Cancel only hides it.
        B.Button("ConfirmDeleteBtn", del.transform, "Remove", () => { del.SetActive(false); social.removeFriend(); });
        B.Button("CancelDeleteBtn", del.transform, "Cancel", () => del.SetActive(false));
        B.Button("BackBtn", p, "Back", () => menu.openMenu("Main"));
    }

    static void RoomList(Transform p, MenuHandler menu)
    {
        // MenuHandler keeps the room list area, the loading text and the button group in separate
        // fields.
        menu.rooms = B.Ui("Rooms", p);
        B.Rect("RoomContent", menu.rooms.transform, 0, 0, 564, 80);
        menu.loadingRooms = B.Text("LoadingRooms", p, "Loading rooms...").gameObject;
        menu.buttons = B.Ui("RoomButtons", p);
        B.Button("JoinBtn", menu.buttons.transform, "Join", () => menu.joinRoom());
        // Create Room uses openMenuNoBack, and the CreateRoom panel's Back does the same to return
        // here.
        B.Button("NewRoomBtn", menu.buttons.transform, "Create Room", () => menu.openMenuNoBack("CreateRoom"));
        B.Button("RefreshBtn", menu.buttons.transform, "Refresh", () => menu.showRooms());
        B.Button("BackBtn", p, "Back", () => menu.back());
    }

    /// <summary>Create room: "InputField" name, "Slider" max players, "Gamemodes" and "Maps" dropdowns; the slider
    /// and mode changes run setMaxPlayers and setMapDropdown as their change bindings.</summary>
    static void CreateRoom(Transform p, MenuHandler menu)
    {
        B.Text("RoomNameLabel", p, "Room name");
        B.Input("InputField", p);
        Slider max = B.Ui("Slider", p).AddComponent<Slider>();
        // Starts at 8, matching the "(8)" shown in the MaxPlayers text below.
        max.value = 8;
        Commands.Bind(max.gameObject, () => menu.setMaxPlayers());
        B.Text("MaxPlayers", p, "Max players: (8)");
        Dropdown gm = B.Ui("Gamemodes", p).AddComponent<Dropdown>();
        // Options are added in ModeNames order, so dropdown index i is the same mode as Modes[i].
        foreach (string m in ModeNames) gm.options.Add(new Dropdown.OptionData(m));
        Commands.Bind(gm.gameObject, () => menu.setMapDropdown());
        Dropdown maps = B.Ui("Maps", p).AddComponent<Dropdown>();
        // Starts with the free-for-all map list.
        foreach (string m in FfaMaps) maps.options.Add(new Dropdown.OptionData(m));
        B.Button("CreateBtn", p, "Create", () => menu.createRoom());
        B.Button("BackBtn", p, "Back", () => menu.openMenuNoBack("RoomList"));
    }

    static void PickMap(Transform p, MenuHandler menu)
    {
        menu.mapSelected = Resources.Load<Sprite>("MapSelected");
        menu.mapUnselected = Resources.Load<Sprite>("MapUnselected");
        for (int i = 0; i < Modes.Length; i++)
        {
            // Each mode button is named with the mode id and labelled with the display name, e.g.
            // "teamdeathmatch" / "Team Deathmatch".
            Button b = B.Button(Modes[i], p, ModeNames[i]);
            // b is declared inside the loop, so each click passes its own button object, whose
            // name is the mode id.
            b.onClick.AddListener(() => menu.setGamemode(b.gameObject));
        }
        // MenuHandler keeps the 60 by 278 map area in mapsObj.
        menu.mapsObj = B.Rect("MapContent", p, 0, 0, 60, 278).gameObject;
        B.Button("BackBtn", p, "Back", () => menu.back());
    }

    // ---- prefabs ----

    public static void RegisterPrefabs()
    {
        // Children in the order the scripts index them.
        EngineHost.RegisterPrefab("RoomSlot", () => Card("RoomSlot", 564, 50, "RoomName", "RoomMap", "RoomPlayers", "RoomMode", "RoomIndex"));
        // The map card's two text children come first from Card, then the "Preview" image is added
        // after them.
        EngineHost.RegisterPrefab("Map", () =>
        {
            GameObject m = Card("Map", 236, 240, "MapName", "MapSize");
            B.Image("Preview", m.transform);
            return m;
        });
        EngineHost.RegisterPrefab("ItemFrame2", () =>
        {
            // Unlike Card, the item frame gets an Image but no Button and no text at its root; its
            // name text sits inside the "Banner".
            GameObject f = B.Rect("ItemFrame2", null, 0, 0, 110, 110).gameObject;
            f.AddComponent<Image>();
            B.Image("Icon", f.transform);
            B.Text("ItemName", B.Image("Banner", f.transform).transform);
            return f;
        });
        EngineHost.RegisterPrefab("FriendSlot", () =>
        {
            GameObject s = B.Rect("FriendSlot", null, 0, 0, 412, 110).gameObject;
            s.AddComponent<Image>();
            B.Image("Picture", B.Image("Frame", s.transform).transform);
            B.Text("FriendName", s.transform);
            B.Text("FriendRank", s.transform);
            B.Image("FriendRankIcon", s.transform);
            B.Text("Status", s.transform);
            // The Join button starts hidden, while Remove starts shown.
            B.Button("JoinBtn", s.transform, "Join", false);
            B.Button("RemoveBtn", s.transform, "Remove");
            return s;
        });
        EngineHost.RegisterPrefab("StoreCard", () =>
        {
            // Children end up in the order Name, Icon, Cost, Edit.
            GameObject c = Card("StoreCard", 600, 56, "Name");
            B.Image("Icon", c.transform);
            B.Text("Cost", c.transform);
            B.Button("Edit", c.transform, "Edit");
            return c;
        });
    }

    /// <summary>A clickable card (RectTransform, Image, Button) with the given Text children.</summary>
    static GameObject Card(string name, float w, float h, params string[] texts)
    {
        // Built with no parent at position (0, 0). The Button has no listener here, so clicks are
        // wired wherever the prefab is used.
        GameObject c = B.Rect(name, null, 0, 0, w, h).gameObject;
        c.AddComponent<Image>();
        c.AddComponent<Button>();
        foreach (string t in texts) B.Text(t, c.transform);
        return c;
    }
}
