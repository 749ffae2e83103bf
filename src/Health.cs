/*
 * Tracks a networked player's or AI enemy's health and drives damage, regeneration, death and
 * ragdoll effects. Damage arrives through the takeDamage RPC. For the owning player it hides
 * health-bar children and, once five seconds pass without damage, Update slowly regenerates. A
 * death credits kills and deaths in Photon custom properties and hands off to the game shell. AI
 * objects skip all networking and the health bar, and on death they destroy themselves over the
 * network and update the wave counters. spawnRagdoll plays the death visuals, awards the killer
 * XP, and checks whether the game has been won.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Health : MonoBehaviour {

    public bool AI;
    private bool dead;
    public float health = 100;									//player's health, gets set when spawned
    public float maxHealth = 100;								//player's max health
    public int team = -1;										//player's team
    private Material skinMaterial;
    /// <summary>
    /// Countdown in seconds, reset to 5 by each hit. Regeneration starts only once it drops below
    /// zero.
    /// </summary>
    private float lastDamage;									//how long player has been out of combat (used when regaining damage taken)
    /// <summary>
    /// Ceiling that regeneration climbs toward. Hits lower it, and Update raises it by 1.5 per
    /// second up to maxHealth.
    /// </summary>
    private float damageTaken = 100;							//how much damage has been taken alive (used for leaderboard damage stat and healing after multiple gunfights)
    private PhotonView photonView;
    /// <summary>
    /// Red-flash progress. Setting it below redLength starts a fade from red back to white in
    /// Update.
    /// </summary>
    public float redTimer = 5;
    private float redLength = 5;
    private Image blood;
    private Transform nametag;
    GameObject healthObj;

	void Start () {
        if (AI)
        {
            // AI objects keep only the skin material, so the red flash still works while the
            // network, nametag and health-bar setup is skipped.
            skinMaterial = transform.GetChild(0).GetChild(1).gameObject.GetComponent<SkinnedMeshRenderer>().material;
            return;
        }
        photonView = GetComponent<PhotonView>();
        skinMaterial = transform.GetChild(0).GetChild(1).gameObject.GetComponent<SkinnedMeshRenderer>().material;
        nametag = transform.FindChild("Nametag");
        healthObj = GameObject.Find("Health");
        if (photonView.isMine)
        {
            // Only the owning client turns on the health-bar children.
            for (int i = 0; i < healthObj.transform.childCount; i++)
            {
                healthObj.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
	}

	void Update () {
        if (redTimer < redLength)
        {
            // Advances three times faster than real time, so a full flash from 0 lasts about 5/3
            // seconds.
            redTimer += Time.deltaTime * 3;
            // Green and blue equal redTimer/redLength: 0 gives pure red and 1 gives white.
            skinMaterial.color = new Color(1, (255f * (redTimer / redLength) / 255), (255f * (redTimer / redLength) / 255), 1);
        }
        if (AI) return;
        if (photonView.isMine)
        {
            if (lastDamage < 0)
            {
                //if its been more than five seconds since damage has been taken, the player regains damaga taken (slowly)
                if (damageTaken < maxHealth)
                {
                    damageTaken += Time.deltaTime * 1.5f;
                    // Health follows the regeneration ceiling but never drops because of it. For
                    // example, after fullyHeal sets health to 100 while damageTaken is 60, the Max
                    // keeps health at 100.
                    health = Mathf.Max(health, Mathf.Min(damageTaken, maxHealth));
                    // Re-enables the bar child for the current point. For health 37.2, CeilToInt
                    // gives 38, so child 37 is shown.
                    healthObj.transform.GetChild(Mathf.CeilToInt(health) - 1).gameObject.SetActive(true);
                }
            }
            else
            {
                lastDamage -= Time.deltaTime;
            }

        }
        else
        {
            if(GameManager.gameShell == null)
            {
                return;
            }
            if(GameManager.gameShell.localPlayer != null)
            {
                // Aims at the camera position mirrored through this player, so the nametag's
                // forward points directly away from the local camera.
                nametag.LookAt(transform.position * 2 - GameManager.gameShell.localCamera.position);
            }
        }
	}
    //RPC called when being shot indicating how much damage is taken and who shot the player
    [PunRPC]
    public void takeDamage(float damage, string shooter, bool explosive)
    {
        if (AI)
        {
            // AI damage bypasses the game-state check, the shooter check and the perks.
            health -= damage;
            if(health <= 0 && !dead)
            {
                if (GameManager.survivalMode)
                    ((WaveSurvival)GameManager.gameShell).kills++;
                // AI ragdolls are pushed along the local player's facing direction, with no
                // explosive force and no custom skin.
                spawnRagdoll(GameManager.gameShell.localPlayer.forward, GetComponent<SurvivalAI>().skin, shooter, false, false);
                PhotonNetwork.Destroy(gameObject.GetComponent<PhotonView>());
                ((WaveSurvival)GameManager.gameShell).enemies -= 1;
                ((WaveSurvival)GameManager.gameShell).updateEnemies();
            }
            return;
        }
        if (photonView.isMine)
        {
            // Damage is applied only on the owning client; other clients ignore the RPC here.
            if (GameManager.getGameState() != GameState.InProgress)
            {
                return;	//game is not in progress
            }

            if (shooter == null)
            {
                return; //if there's no shooter from somehow, return
            }
            // Perks scale damage by type. For example, 50 explosive damage with Blast Shield
            // becomes 32.5, and 50 bullet damage with Juggernaut becomes 45.
            if(!explosive && GameManager.perk.Equals("Juggernaut"))
            {
                damage = damage * 0.9f;
            }
            if (explosive && GameManager.perk.Equals("Blast Shield"))
            {
                damage = damage * 0.65f;
            }

            health -= damage;
            damageTaken -= damage;
            // Each hit resets the five-second delay before regeneration.
            lastDamage = 5f;



            if (health > 0)
            {
                if (!GameManager.survivalMode)
                    bl_IndicatorUtils.SetIndicator(GameManager.getPlayerTransformByName(shooter).gameObject);
            }

            int hp = Mathf.CeilToInt(health);
            for (int i = 0; i < healthObj.transform.childCount; i++)
            {
                // Hides every child at or beyond the rounded-up health. With health 37.2, hp is
                // 38, so children 38 onward are turned off.
                if (i + 1 > hp)
                {
                    healthObj.transform.GetChild(i).gameObject.SetActive(false);
                }
            }

            // The dead flag keeps a second lethal hit from crediting another kill or death.
            if (health <= 0 && !dead)
            {
                if (!GameManager.survivalMode)
                {
                    // A self-kill still counts as a death but gives no kill.
                    if (!PhotonNetwork.player.name.Equals(shooter))
                        addKill(shooter);
                    //die/respawn
                    addDeath(PhotonNetwork.player.name);
                    die(shooter, explosive);
                    dead = true;
                }
                else
                {
                    // In survival mode, dead is set before the handoff and no kill or death stats
                    // are recorded.
                    dead = true;
                    GameManager.gameShell.handleDeath(transform, shooter, false);
                }
            }
        }

    }
    //instantly restores health
    public void fullyHeal()
    {
        health = maxHealth;
        for (int i = 0; i < healthObj.transform.childCount; i++)
        {
            healthObj.transform.GetChild(i).gameObject.SetActive(true);
        }
    }
    //kills the player
    public void die(string shooter, bool explosive)
    {
        GameManager.gameShell.handleDeath(transform, shooter, explosive);
    }
    //RPC called to make a ragdoll where the player died
    [PunRPC]
    public void spawnRagdoll(Vector3 direction, string skin, string killer, bool explosive, bool customSkin)
    {
        // XP goes only to the client whose player made the kill, outside survival mode, and never
        // for killing a player it owns itself.
        if (killer.ToLower().Equals(PhotonNetwork.playerName.ToLower()) && !GameManager.survivalMode && !photonView.owner.name.Equals(PhotonNetwork.playerName))
        {

            int xp = (GameManager.gameMode.ToLowerInvariant().Equals("infected")) ? 50 : 100;


            string xpDis = "+" + xp + "xp";
            // A pending headshot flag raises the reward to 150, or 75 in infected mode, and is
            // cleared so it counts once.
            if (GameManager.gameShell.lastHeadshot)
            {
                GameManager.gameShell.headshotPopup.GetComponent<Animator>().SetTrigger("play");
                GameManager.gameShell.lastHeadshot = false;
                xp = (GameManager.gameMode.ToLowerInvariant().Equals("infected")) ? 75 : 150;
                xpDis = "+" + xp + "xp";
            }
            GameManager.gameShell.scorePopup.GetComponent<Text>().text = xpDis;
            GameManager.gameShell.scorePopup.GetComponent<Animator>().SetTrigger("play");

            GameManager.gameShell.addXp(xp);
            // The killer's loadout: this runs on the victim's object, so the killer is the local player.
            Transform me = GameManager.gameShell.localPlayer;
            // In infected mode, an infected killer not already holding the Axe gets a full Axe
            // loadout and switches to slot 1 on all clients.
            if (GameManager.gameMode.ToLowerInvariant().Equals("infected") && ((Infected)GameManager.gameShell).infected && me != null && !me.GetComponent<WeaponControl>().currentWeaponName.Equals("Axe"))
            {
                string[] weapons = { "Axe", "Axe", "Axe", "Axe" };
                string[] displayNames = { "Axe", "Axe", "Axe", "Axe" };
                string[] skins = { "Stock", "Stock", "Stock" };
                me.GetComponent<WeaponControl>().weapons = weapons;
                me.GetComponent<WeaponControl>().displayNames = displayNames;
                me.GetComponent<WeaponControl>().skins = skins;
                me.GetComponent<WeaponControl>().setWeapons(displayNames, skins, 0);
                me.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 1);
            }
        }



        Vector3 position = transform.position;									//spawn ragdoll in position player died
        Quaternion rotation = transform.rotation;
        
        GameObject r = Instantiate(Resources.Load("PlayerRag"), position, rotation) as GameObject;	//load ragdoll from resources & set its rotation/position
        if (customSkin)
        {
            // The custom skin is base64 image data from NetworkPlayer. LoadImage replaces the
            // 64x32 placeholder size, and point filtering keeps the pixels sharp.
            byte[] bytes = System.Convert.FromBase64String(GetComponent<NetworkPlayer>().skinData);
            Texture2D tex = new Texture2D(64, 32);
            tex.LoadImage(bytes);
            tex.filterMode = FilterMode.Point;
            tex.Apply();
            r.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>().material.mainTexture = tex;
        }
        else
        {
            r.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load<Texture>(skin + "Skin");
        }

        // Random.Range with int bounds excludes the upper bound, so a normal kill pushes with
        // 2000–2599. An explosive kill pushes with 2500–2999 plus a fixed 5000 upward.
        Vector3 force = direction * (2000 + Random.Range(0, 600));
        if (explosive)
        {
            force = (direction * (2000 + Random.Range(500, 1000))) + Vector3.up * 5000;
        }
        //apply a force to the head in the direction of the shot multiplied by a random force addition

        r.transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetComponent<Rigidbody>().AddForce(force);
        // Quality level 1 turns off light probes on the ragdoll's mesh renderers.
        if(GetComponent<WeaponControl>().quality == 1)
        {
            MeshRenderer[] meshRenderers = r.transform.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer rend in meshRenderers)
            {
                rend.useLightProbes = false;
            }
        }
        // The ragdoll is removed after 10 seconds.
        Destroy(r, 10);

        GameManager.gameShell.updateScoreBars();
        // Every ragdoll spawn rechecks the score, so the kill that reaches the win condition ends
        // the game.
        if (GameManager.gameShell.hasWon() && GameManager.getGameState() == GameState.InProgress)
        {
            GameManager.gameShell.endGame();
        }
    }
    public void addDeath(string shooter)
    {
        // Stops here when the game shell's addDeath returns false.
        if (!GameManager.gameShell.addDeath())
            return;
        // Matches players by name, and the loop keeps going after a match. A null property table
        // ends the whole loop.
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            if (player == null)
            {
                continue;
            }
            if (player.name.Equals(shooter))
            {
                if (player.customProperties == null)
                {
                    return;
                }
                ExitGames.Client.Photon.Hashtable properties = player.customProperties;
                // A missing deaths entry counts as 0, so the first death stores 1.
                properties["deaths"] = (int)(properties["deaths"] ?? 0) + 1;
                player.SetCustomProperties(properties);
            }
        }
        return;
    }
    public void addKill(string shooter)
    {
        if (!GameManager.gameShell.addKill())
            return;
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            if (player == null)
            {
                continue;
            }
            if (player.name.Equals(shooter))
            {
                if (player.customProperties == null)
                {
                    return;
                }
                ExitGames.Client.Photon.Hashtable properties = player.customProperties;
                properties["kills"] = (int)(properties["kills"] ?? 0) + 1;
                player.SetCustomProperties(properties);
                //RPC called only on the shooting player
                if (photonView == null)
                {
                    return;
                }
                // The XP RPC targets only the matched shooter, while the kill message goes to all
                // clients and names the local player as the victim.
                photonView.RPC("addXP", player, 10);	//add xp to player
                photonView.RPC("sendMessage", PhotonTargets.All, shooter + " killed " + PhotonNetwork.playerName);	//"person1 killed person2" type of message
            }
        }
        return;
    }
}
