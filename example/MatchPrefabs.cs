using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the match scripts load by name (Resources.Load, PhotonNetwork.Instantiate): players, AI, ragdoll,
/// game manager, grenades and the scoreboard / case list pieces.
/// </summary>
public static class MatchPrefabs
{
    /// <summary>One weapon under the player's hand. The object is named as WeaponControl looks it up: the store name
    /// without spaces (Saving's "primary" etc. with spaces removed).</summary>
    public class Gun
    {
        public string store, grenade;
        public Type kind;
        public float damage, cooldown, range, reload, recoil, move = 1f;
        public int clip;
        public bool scope, melee;
        public string obj => store.Replace(" ", string.Empty);
    }

    static Gun G(string store, Type kind, float damage, float cooldown, int clip, float range, float reload, float recoil,
        bool scope = false, float move = 1f)
    {
        return new Gun { store = store, kind = kind, damage = damage, cooldown = cooldown, clip = clip, range = range,
            reload = reload, recoil = recoil, scope = scope, move = move };
    }

    /// <summary>Every weapon of the game with placeholder stats (the store sells these names).
    /// Primary: Special Forces Rifle, Training Rifle, Battle Rifle, Marksman Rifle, Auto Shotgun, Pump Shotgun, Sniper
    /// Rifle; secondary: Pistol; melee: Axe; equipment: Frag Grenade, Flashbang.</summary>
    public static readonly Gun[] Guns =
    {
        //  store name               class                   dmg  cooldown clip range reload recoil
        G("Special Forces Rifle", typeof(AutomaticWeapon),       12, 0.10f, 30, 40, 2.0f, 4),
        G("Training Rifle",       typeof(AutomaticWeapon),        9, 0.12f, 25, 30, 2.0f, 5),
        G("Battle Rifle",         typeof(BurstFireWeapon),       14, 0.30f, 24, 50, 2.0f, 3),
        G("Marksman Rifle",       typeof(SemiAutomaticWeapon),   30, 0.35f, 10, 80, 2.5f, 6, scope: true),
        G("Auto Shotgun",         typeof(AutomaticShotgun),       8, 0.30f,  8, 12, 3.0f, 8, move: 0.95f),
        G("Pump Shotgun",         typeof(SemiAutomaticShotgun),  12, 0.80f,  6, 10, 3.0f, 10, move: 0.95f),
        G("Sniper Rifle",         typeof(SemiAutomaticSniper),   60, 1.20f,  5, 150, 3.0f, 20, move: 0.85f),
        G("Pistol",               typeof(SemiAutomaticWeapon),   15, 0.25f, 12, 25, 1.5f, 3),
        new Gun { store = "Axe", kind = typeof(SemiAutomaticWeapon), melee = true, damage = 50, cooldown = 0.6f, clip = 9999, range = 2.5f, move = 1.05f },
        new Gun { store = "Frag Grenade", kind = typeof(Grenade), grenade = "FragGrenade", cooldown = 1f, clip = 1, range = 20 },
        new Gun { store = "Flashbang", kind = typeof(Grenade), grenade = "Flashbang", cooldown = 1f, clip = 1, range = 20 },
    };

    /// <summary>The skins every weapon carries (WeaponSkin components; "Stock" is the plain one).</summary>
    public static readonly string[] SkinNames = { "Stock", "Gold", "Camo", "Arctic" };

    public static void RegisterPrefabs()
    {
        EngineHost.RegisterPrefab("Player", Player);
        EngineHost.RegisterPrefab("AI Player", AiPlayer);
        EngineHost.RegisterPrefab("PlayerRag", () =>
        {
            GameObject r = Character("PlayerRag", false, out Transform head, out _);
            head.gameObject.AddComponent<Rigidbody>();
            return r;
        });
        EngineHost.RegisterPrefab("GameManager", () =>
        {
            GameObject g = new GameObject("GameManager");
            g.AddComponent<PhotonView>();
            g.AddComponent<GameManager>().enabled = false;   // GameSetup enables it
            g.AddComponent<RPCExecuter>();
            return g;
        });
        foreach (Gun gun in Guns)
        {
            if (gun.grenade == null) continue;
            string type = gun.grenade;
            EngineHost.RegisterPrefab(type, () =>
            {
                GameObject g = new GameObject(type);
                g.AddComponent<MeshRenderer>();
                g.AddComponent<Rigidbody>();
                g.AddComponent<Equipment>().flashbang = type == "Flashbang";
                return g;
            });
        }
        EngineHost.RegisterPrefab("ScoreboardTeam", () =>
        {
            GameObject t = Build.Ui("ScoreboardTeam");
            t.AddComponent<Image>();
            Text name = Build.Text("TeamName", t.transform);
            Build.Text("TeamCount", name.transform);
            return t;
        });
        EngineHost.RegisterPrefab("ScoreboardSlot", () =>
        {
            // Children by index: 0 PlayerName, 1 Kills, 2 Deaths, 3 RankImage (child: level), 4 Ping, 5 add-friend button.
            GameObject s = Build.Ui("ScoreboardSlot");
            s.AddComponent<Image>();
            s.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 27);
            Build.Text("PlayerName", s.transform);
            Build.Text("Kills", s.transform);
            Build.Text("Deaths", s.transform);
            Build.Text("RankLevel", Build.Image("RankImage", s.transform).transform);
            Build.Image("Ping", s.transform);
            Build.Button("AddFriendBtn", s.transform, "+", false);
            return s;
        });
        EngineHost.RegisterPrefab("CaseSlot", () =>
        {
            GameObject c = Build.Ui("CaseSlot");
            c.AddComponent<Image>();
            Build.Text("CaseWinner", Build.Image("CaseFrame", c.transform).transform);
            return c;
        });
    }

    static GameObject Player()
    {
        GameObject p = Character("Player", true, out Transform head, out Transform hand);
        p.tag = "Player";
        p.AddComponent<PhotonView>();
        CharacterController cc = p.AddComponent<CharacterController>();
        cc.center = new Vector3(0, -0.1f, 0);
        cc.height = 1.8f;
        cc.radius = 0.4f;
        p.AddComponent<Animator>();
        p.AddComponent<NetworkPlayer>();
        TouchControl tc = p.AddComponent<TouchControl>();
        tc.head = head;
        tc.enabled = false;   // the mode's spawnPlayer enables it for the local player
        p.AddComponent<Footsteps>();
        Arm(p.AddComponent<WeaponControl>(), hand);
        p.AddComponent<Health>();
        Build.Obj("Nametag", p.transform).AddComponent<TextMesh>().transform.localPosition = new Vector3(0, 1.2f, 0);
        return p;
    }

    static GameObject AiPlayer()
    {
        GameObject a = Character("AI Player", true, out _, out Transform hand);
        a.tag = "Player";
        a.AddComponent<PhotonView>();
        CapsuleCollider c = a.AddComponent<CapsuleCollider>();
        c.center = new Vector3(0, -0.1f, 0);
        c.height = 1.8f;
        c.radius = 0.4f;
        a.AddComponent<Rigidbody>();   // falls from its spawn height onto the ground; the agent walks it flat
        a.AddComponent<NavMeshAgent>().speed = 2.5f;
        a.AddComponent<Animator>();
        Arm(a.AddComponent<WeaponControl>(), hand).AI = true;
        Health h = a.AddComponent<Health>();
        h.AI = true;
        a.AddComponent<SurvivalAI>();
        return a;
    }

    static WeaponControl Arm(WeaponControl wc, Transform hand)
    {
        wc.muzzleFlashes = new Texture[] { Resources.Load<Texture>("MuzzleFlash1"), Resources.Load<Texture>("MuzzleFlash2") };
        // Until setWeapons arrives, a remote copy holds the pistol.
        wc.currentWeapon = hand.Find("Pistol").GetComponent<Weapon>();
        return wc;
    }

    /// <summary>
    /// The character rig the scripts walk by index: root/Body(0)/Armature(0)/Hips(0)/Spine(0)/Chest(0) is the
    /// "body" that pitches (its local y axis points to the world's right, so Rotate(0, a, 0) looks up or down);
    /// Chest/head/Main Camera (child 0, a MainCamera); Chest/r_arm/r_forearm(0)/r_hand(0)/one child per weapon;
    /// Body/Mesh (child 1) the skinned mesh. A "Head" collider sits directly under the root (headshots), but not
    /// on the ragdoll (no weapons): it stops no shots.
    /// </summary>
    static GameObject Character(string name, bool weapons, out Transform head, out Transform hand)
    {
        GameObject root = new GameObject(name);
        Transform body = Build.Obj("Body", root.transform).transform;
        Transform t = body;
        foreach (string n in new[] { "Armature", "Hips", "Spine", "Chest" }) t = Build.Obj(n, t).transform;
        Transform chest = t;
        chest.localPosition = new Vector3(0, 0.3f, 0);
        chest.localRotation = Quaternion.Euler(0, 0, -90);
        Build.Obj("Mesh", body).AddComponent<SkinnedMeshRenderer>();
        head = Build.Obj("head", chest).transform;
        head.localPosition = new Vector3(-0.4f, 0, 0);   // 0.4 above the chest
        head.gameObject.AddComponent<AudioSource>();
        head.gameObject.AddComponent<AudioSource>();
        GameObject cam = Build.Obj("Main Camera", head, false);
        cam.transform.localRotation = Quaternion.Euler(0, 0, 90);   // faces the root's forward
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<Animator>();
        Transform arm = Build.Obj("r_arm", chest).transform;
        arm.localPosition = new Vector3(0.2f, 0.3f, 0.4f);   // right of, below and in front of the chest
        arm.localRotation = Quaternion.Euler(0, 0, 90);
        hand = Build.Obj("r_hand", Build.Obj("r_forearm", arm).transform).transform;
        if (weapons) foreach (Gun g in Guns) Weapon(g, hand);
        if (!weapons) return root;
        SphereCollider hc = Build.Obj("Head", root.transform).AddComponent<SphereCollider>();
        hc.center = new Vector3(0, 0.7f, 0);
        hc.radius = 0.35f;
        return root;
    }

    static void Weapon(Gun g, Transform hand)
    {
        GameObject o = Build.Obj(g.obj, hand, false);
        Weapon w = (Weapon)o.AddComponent(g.kind);
        w.damage = g.damage; w.cooldown = g.cooldown; w.clipSize = g.clip; w.clipAmmo = g.clip; w.ammo = g.clip;
        w.range = g.range; w.reloadLength = g.reload; w.recoil = g.recoil; w.hasScope = g.scope; w.melee = g.melee;
        w.movementModifier = g.move; w.meleeDelay = 0.2f; w.accuracy = 100;
        w.clipOutTime = g.reload * 0.3f; w.clipInTime = g.reload * 0.7f; w.chamberTime = -1;
        if (w is Grenade gr) gr.type = g.grenade;
        o.transform.localPosition = new Vector3(0, 0, 0.3f);
        Build.Obj("Gun", o.transform).AddComponent<MeshRenderer>();
        if (!g.melee && g.grenade == null)
        {
            GameObject cube = Build.Obj("Cube", Build.Obj("MuzzleFlash", o.transform).transform);
            cube.transform.localPosition = new Vector3(0, 0, 0.6f);
            cube.AddComponent<MeshRenderer>().enabled = false;
        }
        if (g.scope || g.kind == typeof(SemiAutomaticSniper))
        {
            GameObject cam = Build.Obj("Camera", o.transform, false);
            cam.transform.localPosition = new Vector3(0, 0.1f, -0.3f);
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().fieldOfView = 20;
            cam.AddComponent<Animator>();
        }
        if (g.grenade == null)
            foreach (string s in SkinNames)
            {
                WeaponSkin ws = o.AddComponent<WeaponSkin>();
                ws.name = s;
                ws.texture = Resources.Load<Texture>(g.obj + "_" + s);
            }
    }
}
