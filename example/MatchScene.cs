using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The match scene: one arena serves every map name. It holds what the match scripts look up by name: the
/// GameSetup (or, for "test", the Connector test room), "Scripts" (Crosshair, tracer pool), bullet holes,
/// "DeathCamera", the HUD canvas, ground, walls, spawn points and pickups.
/// </summary>
public static class MatchScene
{
    /// <summary>Every scene name the menu loads: its maps (Shipyard is loaded as "ShipYard"), the default "Office",
    /// and "test", the Connector test room.</summary>
    public static string[] MapNames = { "Warehouse", "Sandstorm", "Factory", "ShipYard", "Farm", "Forest", "Office", "test" };

    /// <summary>Spawn points: one row along the forward (z) axis, so two players face each other after one turn
    /// at most.</summary>
    public static readonly float[] SpawnZ = { -15f, -9f, -3f, 3f, 9f, 15f };

    public static void RegisterPrefabs()
    {
        MatchPrefabs.RegisterPrefabs();
    }

    public static void Build(string mapName)
    {
        bool test = mapName == "test";
        Arena(mapName);
        GameObject scripts = global::Build.Obj("Scripts");
        GameObject bullets = global::Build.Obj("Bullets", scripts.transform);
        for (int i = 0; i < 10; i++)
        {
            GameObject b = global::Build.Obj("Bullet", bullets.transform);
            b.AddComponent<TrailRenderer>();
            b.AddComponent<Bullet>();
        }
        bullets.AddComponent<BulletController>();
        GameObject holes = global::Build.Obj("BulletHoles");
        for (int i = 0; i < 20; i++) global::Build.Obj("BulletHole", holes.transform, false).AddComponent<MeshRenderer>();
        holes.AddComponent<BulletHoleManager>();
        GameObject deathCam = global::Build.Obj("DeathCamera");
        deathCam.AddComponent<Camera>();
        deathCam.AddComponent<DeathCamera>();
        GameObject hud = Hud(scripts, test);
        if (test)
        {
            // The test room: Connector joins room "test", then shows the HUD and switches on GameManager, HUDFPS, chat.
            hud.SetActive(false);
            GameObject c = global::Build.Obj("Connector");
            c.AddComponent<PhotonView>();
            c.AddComponent<GameManager>().enabled = false;
            c.AddComponent<RPCExecuter>();
            HUDFPS fps = c.AddComponent<HUDFPS>();
            fps.text = hud.transform.Find("FPS").GetComponent<Text>();
            fps.enabled = false;
            c.AddComponent<ChatManager>().enabled = false;
            c.AddComponent<Connector>().canvas = hud;
            return;
        }
        GameObject social = global::Build.Obj("Social");
        SocialControl sc = social.AddComponent<SocialControl>();
        sc.loading = global::Build.Obj("SocialLoading", social.transform, false);
        sc.friendsBtn = global::Build.Obj("FriendsBtn", social.transform, false);
        sc.requests = global::Build.Obj("Requests", social.transform, false);
        sc.deleteBtn = global::Build.Obj("DeleteBtn", social.transform, false);
        global::Build.Obj("GameSetup").AddComponent<GameSetup>();
    }

    /// <summary>Ground, ceiling, four walls, a row of spawn points, an ammo and a health pickup.</summary>
    static void Arena(string mapName)
    {
        GameObject map = global::Build.Obj(mapName);
        // Closed all round: the weapons take the first of a shot's hits, so every shot must hit something.
        Box("Ground", map, new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        Box("Ceiling", map, new Vector3(0, 20.5f, 0), new Vector3(60, 1, 60));
        Box("Wall", map, new Vector3(0, 10, 30), new Vector3(60, 21, 1));
        Box("Wall", map, new Vector3(0, 10, -30), new Vector3(60, 21, 1));
        Box("Wall", map, new Vector3(30, 10, 0), new Vector3(1, 21, 60));
        Box("Wall", map, new Vector3(-30, 10, 0), new Vector3(1, 21, 60));
        foreach (float z in SpawnZ)
        {
            GameObject s = global::Build.Obj("Spawn", map.transform);
            s.tag = "Spawn";
            s.transform.position = new Vector3(0, 1, z);
        }
        Pickup(map, PickupBonus.PickupType.Ammo, new Vector3(4, 1, -15));
        Pickup(map, PickupBonus.PickupType.Health, new Vector3(-4, 1, -15));
    }

    static BoxCollider Box(string name, GameObject parent, Vector3 pos, Vector3 size)
    {
        GameObject g = global::Build.Obj(name, parent.transform);
        g.transform.position = pos;
        g.AddComponent<MeshRenderer>();
        BoxCollider b = g.AddComponent<BoxCollider>();
        b.size = size;
        return b;
    }

    static void Pickup(GameObject map, PickupBonus.PickupType type, Vector3 pos)
    {
        BoxCollider b = Box("PickupBonus", map, pos, new Vector3(1, 2, 1));
        b.isTrigger = true;
        b.gameObject.layer = 2;   // bullets pass through
        b.GetComponent<MeshRenderer>().enabled = false;
        global::Build.Obj(type + "Crate", b.transform).AddComponent<MeshRenderer>();
        b.gameObject.AddComponent<PickupBonus>().type = type;
    }

    // ---- HUD ----

    static Text T(string name, Transform p, string text = "", bool active = true)
    {
        return global::Build.Text(name, p, text, active);
    }

    static GameObject Panel(string name, Transform p, bool active = true)
    {
        GameObject g = global::Build.Ui(name, p, active);
        g.AddComponent<Image>();
        return g;
    }

    /// <summary>A button; bind, when given, is its click binding set in the scene.</summary>
    static Button Btn(string name, Transform p, string label, UnityAction bind = null, bool active = true)
    {
        Button b = global::Build.Button(name, p, label, active);
        if (bind != null) b.gameObject.AddComponent<SceneBinding>().action = bind;
        return b;
    }

    static GameObject Hud(GameObject scripts, bool test)
    {
        GameObject hud = global::Build.Ui("HUD");
        hud.AddComponent<Canvas>();
        Transform h = hud.transform;

        Panel("TouchPad", h).AddComponent<TouchCamera>();
        Panel("Joystick", h).AddComponent<bl_Joystick>();
        Panel("FireBtn", h).AddComponent<FireButton>();
        GameObject crosshair = Panel("Crosshair", h);
        Crosshair ch = scripts.AddComponent<Crosshair>();
        ch.obj = crosshair;
        if (!test) scripts.AddComponent<ChatManager>();
        Panel("Scope", h);
        Panel("Scope2", h);
        Btn("ScopeBtn", h, null);
        Btn("ReloadBtn", h, null);
        Btn("ScoreBtn", h, null);

        // Weapon slots: 1 and 2 guns (ammo, name, icon), 3 melee (name, icon), 4 equipment (count, name, icon).
        for (int i = 1; i <= 4; i++)
        {
            Transform s = Btn("Slot" + i, h, null).transform;
            if (i != 3) T("Slot" + i + "Ammo", s);
            T("Slot" + i + "Name", s);
            global::Build.Image("Slot" + i + "Icon", s);
        }

        T("TimeLeft", h);
        T("GameMessage", h);
        T("AlertText", h);
        T("KillsText", global::Build.Ui("Kills", h).transform);
        Transform health = global::Build.Ui("Health", h).transform;
        for (int i = 0; i < 100; i++) global::Build.Image("HP", health, false);
        T("ScoreText", h).gameObject.AddComponent<Animator>();
        Panel("HeadshotText", h).AddComponent<Animator>();
        GameObject rank = Panel("RankPopup", h);
        rank.AddComponent<Animator>();
        rank.AddComponent<AudioSource>();
        global::Build.Image("RankPopupFrame", rank.transform);
        global::Build.Image("RankPopupIcon", rank.transform);
        T("RankPopupText", rank.transform);
        GameObject flash = Panel("FlashbangHandler", h);
        flash.AddComponent<Animator>();
        flash.AddComponent<AudioSource>();
        T("ChatText", h);
        Text fps = T("FPS", h);
        if (!test) fps.gameObject.AddComponent<HUDFPS>().text = fps;

        // Chat: ChatBtn opens the send window, SendBtn (wired by GameShell) sends ChatInput.
        GameObject send = Panel("SendWindow", h);
        global::Build.Ui("ChatInput", send.transform).AddComponent<InputField>();
        Btn("SendBtn", send.transform, "Send");
        Btn("ChatBtn", h, null, () => send.SetActive(true));

        // Death screen: 0 respawn button (its colour turns green when allowed; child: countdown text),
        // 1 killed-by panel (child: text), 2 the rewarded-video button.
        Transform death = Panel("DeathScreen", h).transform;
        T("RespawnTimer", Btn("RespawnBtn2", death, null).transform);
        T("KilledBy", Panel("KilledByPanel", death).transform);
        Btn("VideoBtn", death, "Watch a video", null, false);

        Transform surv = Panel("GameOverSurvival", h).transform;
        foreach (string n in new[] { "Wave", "KillCount", "Accuracy", "RewardSurvival" }) T(n, surv);
        Btn("ExitBtn", surv, "Menu", () => PhotonNetwork.Disconnect());

        // Scoreboard: ScoreboardContent's first three children are kept (tag DoNotDelete): the results panel
        // (GameOver), the case list and the title; team panels follow from index 3.
        Transform board = Panel("Scoreboard2", h).transform;
        Transform content = global::Build.Ui("ScoreboardContent", board).transform;
        Transform over = Panel("GameOver", content).transform;
        foreach (string n in new[] { "Winner", "MostKills", "MostDeaths", "HighestKDR", "MatchBonus", "Rank2", "XPRemaining", "XPGained", "NextRound" })
            T(n, over);
        global::Build.Image("RankIcon", over);
        global::Build.Image("XPBar", over);
        Btn("FCoinL", global::Build.Ui("GOL", over).transform, "Free coins", null, false);
        GameObject cases = global::Build.Ui("Cases", content);
        global::Build.Ui("CaseContent", cases.transform);
        GameObject title = T("ScoreboardTitle", content, "Scoreboard").gameObject;
        foreach (GameObject g in new[] { over.gameObject, cases, title }) g.tag = "DoNotDelete";

        // Pause menu with the settings the match reads.
        Transform menu = Panel("Menu", h).transform;
        Transform settings = Panel("SettingsMenu", menu).transform;
        GameObject sens = global::Build.Ui("Sensitivity", settings);
        sens.AddComponent<Slider>();
        Commands.Bind(sens, () => GameManager.gameShell.setSensitivity(sens.GetComponent<Slider>().value));
        GameObject quality = global::Build.Ui("Quality", settings);
        Dropdown dd = quality.AddComponent<Dropdown>();
        dd.options.Add(new Dropdown.OptionData("High"));
        dd.options.Add(new Dropdown.OptionData("Low"));
        Commands.Bind(quality, () => GameManager.gameShell.setQuality(quality.GetComponent<Dropdown>().value));
        Btn("SettingsBtn", menu, "Settings", () => settings.gameObject.SetActive(true));
        Btn("ResumeBtn", menu, "Resume", () => menu.gameObject.SetActive(false));
        Btn("LeaveBtn", menu, "Leave", () => PhotonNetwork.Disconnect());
        Btn("MenuBtn", h, null, () => menu.gameObject.SetActive(true));

        // Add-friend window (GameMenu): 0 question, 1 confirm, 2 cancel.
        Transform add = Panel("AddFriendWindow", h, false).transform;
        T("AddFriendText", add);
        Btn("AddFriendYes", add, "Add");
        Btn("AddFriendNo", add, "Cancel");
        hud.AddComponent<GameMenu>().addFriendWindow = add.gameObject;

        // Message box (Util.showMessage writes child 1).
        Transform box = Panel("MessageBox", h, false).transform;
        global::Build.Image("MessageFrame", box);
        T("MessageText", box);
        Btn("MessageOk", box, "OK", () => box.gameObject.SetActive(false));
        scripts.AddComponent<Util>().messageBox = box.gameObject;
        return hud;
    }
}

/// <summary>
/// A click binding set in the scene on a button (a persistent listener). The engine keeps such bindings when a
/// script clears a button's runtime listeners (GameShell.Start clears every button), so it is put back here.
/// </summary>
public class SceneBinding : MonoBehaviour
{
    public UnityAction action;

    void OnEnable() { Keep(); }
    void Update() { Keep(); }

    void Keep()
    {
        Button b = GetComponent<Button>();
        if (b != null && action != null && !b.onClick.listeners.Contains(action)) b.onClick.listeners.Insert(0, action);
    }
}
