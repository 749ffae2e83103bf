/*
 * Keeps the player's save as one static list of key=value strings. Awake sets the file paths and
 * flags a new player when a file is missing, and Start then opens the loading flow or loads the
 * save and applies it. loadGame decodes the Base64 data file into the list, and processData turns
 * the weapon and character strings into StoreItem ownership and fills in missing keys. saveGame
 * reverses this by rebuilding those strings from ownership, then writing the Base64 data and an
 * MD5 checksum of the list plus a key. Other code reads and changes the list only through the
 * static accessors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// One entry of the save list; ToString gives the same key=value form the checksum uses.
/// </summary>
public class SaveValue {
    public string key;
    public string value;

    public SaveValue(string key, string value)
    {
        this.key = key;
        this.value = value;
    }

    public override string ToString()
    {
        return key + "=" + value;
    }
}

public class Saving : MonoBehaviour {
	public static string savePath;
    public static string checksumPath;
    public string key;
    public static bool newPlayer = false;

    /// <summary>
    /// Each key appears at most once because every setter searches before adding, and entries keep
    /// insertion order, which both the file and the checksum follow.
    /// </summary>
    public static List<SaveValue> values = new List<SaveValue>();

    public static string playerName = string.Empty;
	public static bool hacked = false;

    public static string checksumKey = string.Empty;

	void Awake()
	{
		newPlayer = false;
        values.Clear();

        savePath = Application.persistentDataPath + "/data.bin";
        checksumPath = Application.persistentDataPath + "/load.bin";

        // generateChecksum reads this static copy, so the inspector key must be copied here before
        // any save.
        checksumKey = key;

		// Either file missing counts as a new player; File.Create empties the data file even if it
		// existed, and the checksum file is only written by the first saveGame.
		if (!File.Exists(savePath) || !File.Exists(checksumPath) )
		{
			File.Create(savePath).Close();
            print("Save created");
            newPlayer = true;
		}
	}

    // Use this for initialization
    void Start () {
		if (newPlayer)
		{
            Debug.LogWarning("NEW PLAYER");
            Localization.initialize();
			MenuHandler.instance.openMenu("Loading");
            SocialControl.instance.checkHash(true);
		} else
        {
            loadGame(true);
            // A failure while applying the loaded data is only logged, so the main menu still
            // opens unless hacked is set.
            try
            {
                onLoadComplete();
            } catch (Exception e) { Debug.LogError(e.StackTrace); }
			if (!hacked)
			{
				MenuHandler.instance.openMenu("Main");
				MenuHandler.instance.refreshInfo();
			}
        }
    }

    public void onLoadComplete()
    {
        SkinCreator.instance.init();
        Localization.initialize();
        this.transform.GetComponent<MainMenu>().freeCoinCheck();
        this.transform.GetComponent<CaseManager>().initialize();

        //prestige
        for (int i = 0; i < StoreManager.storeItems.Count; i++)
        {
            StoreItem item = StoreManager.storeItems[i];
            // Perks unlock by level rather than purchase: with level 5, every perk whose
            // levelUnlocked is 5 or less becomes owned. int.Parse throws if level is not a number.
            if (item.type.Equals("Perk") && int.Parse(getValue("level")) >=  item.levelUnlocked)
            {
                item.owned = true;
            }
        }
        SocialControl.instance.init();
    }
   
    public void newGame(InputField name)
    {
        // An empty name returns before anything is set or saved.
        if (name.text.Equals(string.Empty))
            return;
        setValue("name", name.text);
        playerName = name.text;
        setValue("coins", 2130706432+string.Empty);
        setValue("cases", 2130706432 + string.Empty);
		// Weapon entries use the Name:Skin; form with a trailing comma, so processData takes its
		// updated path.
		setValue("weapons", "Special Forces Rifle:Stock;,Training Rifle:Stock;,Pistol:Stock;,Frag Grenade:;,Axe:Stock;,");
        setValue("characters", "Default,");
        setValue("primary", "Special Forces Rifle");
        setValue("primarySkin", "Stock");
        setValue("secondary", "Pistol");
        setValue("secondarySkin", "Stock");
        setValue("character", "Default");
        setValue("equipment", "Frag Grenade");
        setValue("perk", "Hollow Points");
        setValue("melee", "Axe");
		setValue("meleeSkin", "Stock");
        setValue("level", "1");
        setValue("xp", "0");
        setValue("prestige", "0");
        setValue("quality", "0");
        setValue("useCustomSkin", "false");
        // processData turns the strings just set into StoreItem ownership, and saveGame(true) then
        // rebuilds weapons and characters from that ownership before writing.
        processData();
        saveGame(true);
        MenuHandler.instance.openMenu("Main");
        MenuHandler.instance.refreshInfo();
        newPlayer = false;
        onLoadComplete();
    }

    public static void processData()
    {
        StoreManager.ownedWeapons.Clear();
        string data = getValue("weapons");
        string[] weaponSet = data.Split(",".ToCharArray());
        bool oldFormat = false;
        // A colon anywhere marks the updated format; older saves hold bare names separated by
        // commas.
        if (data.Contains(":"))
        {
			//updated system
            print("updated");
			for (int i = 0; i < weaponSet.Length; i++)
            {
				if (weaponSet[i].Equals(string.Empty))
					continue;
				// For example, Pistol:Stock; gives weapon Pistol and skins Stock and an empty
				// string; the trailing comma leaves an empty entry that is skipped above.
				string weapon = weaponSet[i].Split(":".ToCharArray())[0];
				// Weapons with no store object in the scene are ignored together with their skins.
				if (GameObject.Find(weapon) != null) {
					GameObject.Find(weapon).GetComponent<StoreItem>().owned = true;
				} else {
					continue;
				}
				string[] skins = weaponSet[i].Split(":".ToCharArray())[1].Split(";".ToCharArray());
				// Skins are StoreItem components on the weapon's first child, matched by each
				// component's name.
				foreach (StoreItem item in GameObject.Find(weapon).transform.GetChild(0).GetComponents<StoreItem>())
				{
					foreach (string skinName in skins)
					{
						if (skinName.Equals(item.name))
						{
							item.owned = true;
						}
					}
				}
            }
        }
        else
        {
			//old system
            print("not updated");
			oldFormat = true;
			for (int i = 0; i < weaponSet.Length; i++)
			{
				if (weaponSet[i].Equals(string.Empty))
					continue;
				// Old saves list no skins, so the first skin component on the weapon's first child
				// is marked owned and both chosen skins reset to Stock.
				GameObject.Find(weaponSet[i]).GetComponent<StoreItem>().owned = true;
				if (GameObject.Find(weaponSet[i]).transform.childCount > 0)
					GameObject.Find(weaponSet[i]).transform.GetChild(0).GetComponents<StoreItem>()[0].owned = true;
			}
			setValue("primarySkin", "Stock");
			setValue("secondarySkin", "Stock");
        }

        // A save without a level goes to the new-player screen; returning here also skips the
        // rewrite of old-format saves at the end.
        if (!hasValue("level") || getValue("level").Equals(string.Empty))
        {
            setValue("level", "1");
            setValue("xp", "0");
            setValue("prestige", "0");
            MenuHandler.instance.openMenu("NewPlayer");
            newPlayer = true;
            return;
        }

        data = getValue("characters");
        string[] charSet = data.Split(",".ToCharArray());
        for (int i = 0; i < charSet.Length; i++)
        {
            if (charSet[i].Equals(string.Empty))
                continue;
            // The spelling YellowNinja is mapped to the store object name Yellow Ninja, both in
            // the owned list and in the selected character.
            if (charSet[i].Equals("YellowNinja"))
                charSet[i] = "Yellow Ninja";
            GameObject.Find(charSet[i]).GetComponent<StoreItem>().owned = true;
        }

        if (getValue("character").Equals("YellowNinja"))
            setValue("character","Yellow Ninja");

        // An empty name gets a random one from Player1 to Player999998, since the int upper bound
        // is exclusive.
        if (getValue("name").Equals(string.Empty))
            setValue("name", "Player" + Random.Range(1, 999999));
        playerName = getValue("name");
        PhotonNetwork.playerName = playerName;
        if (!hasValue("primarySkin") || !hasValue("secondarySkin"))
        {
            setValue("primarySkin", "Stock");
            setValue("secondarySkin", "Stock");
        }
        // Missing equipment or melee also fills defaults and sends the player to the new-player
        // screen, ending before the later checks.
        if(!hasValue("equipment") || !hasValue("melee")) {
            setValue("equipment", "Frag Grenade");
            setValue("melee", "Axe");
            MenuHandler.instance.openMenu("NewPlayer");
            newPlayer = true;
            return;
        }

        // A melee item chosen as secondary, or a secondary chosen as primary, is replaced by a
        // default weapon with the Stock skin.
        if (StoreManager.itemByName(getValue("secondary")).type.Equals("Melee"))
        {
            setValue("secondary", "Pistol");
            setValue("secondarySkin", "Stock");
        }
        if (StoreManager.itemByName(getValue("primary")).type.Equals("Secondary"))
        {
            setValue("primary", "Training Rifle");
            setValue("primarySkin", "Stock");
        }

        if(!hasValue("perk"))
            setValue("perk", "Hollow Points");
        if (!hasValue("quality"))
            setValue("quality", "0");
        if (!hasValue("useCustomSkin"))
            setValue("useCustomSkin", "false");
        // Only old-format saves are rewritten at once, which stores them in the Name:Skin; form
        // from then on.
        if (oldFormat)
            saveGame(true);
    }

    /// <summary>
    /// An existing key is overwritten in place, so its position in the list and in the checksum
    /// stays the same; a new key is appended at the end.
    /// </summary>
    public static void setValue(string key, string value)
    {
        for (int i = 0; i < values.Count; i++)
            if (values[i].key.Equals(key))
            {
                values[i].value = value;
                return;
            }

        values.Add(new SaveValue(key, value));
    }

    /// <summary>
    /// Adds to the stored number, e.g. xp 40 incremented by 25 becomes 65. A missing key starts at
    /// the increment itself, and a non-numeric stored value makes int.Parse throw.
    /// </summary>
    public static void incrementValue(string key, int value)
    {
        for (int i = 0; i < values.Count; i++)
            if (values[i].key.Equals(key))
            {
                values[i].value = (int.Parse(values[i].value) + value) + string.Empty;
                return;
            }

        values.Add(new SaveValue(key, value + string.Empty));
    }

    /// <summary>
    /// Concatenates onto the stored string, or creates the entry when the key is new.
    /// </summary>
    public static void appendValue(string key, string value)
    {
        for (int i = 0; i < values.Count; i++)
            if (values[i].key.Equals(key))
            {
                values[i].value = values[i].value + value;
                return;
            }

        values.Add(new SaveValue(key, value));
    }

    public static string getValue(string key)
    {
        // coins and cases never come from the list; these keys always return the same fixed
        // number.
        if (key.Equals("coins") || key.Equals("cases"))
            return 2130706432+string.Empty;
        for (int i = 0; i < values.Count; i++)
            if (values[i].key.Equals(key))
            {
                return values[i].value;
            }
        // A missing key is added with an empty value, so the next save writes it as the key
        // followed by = and nothing else.
        setValue(key, string.Empty);
        return string.Empty;
    }

    public static bool hasValue(string key)
    {
        // True only for a non-empty value. getValue never returns null, and asking about a missing
        // key adds an empty entry for it.
        return getValue(key) != null && getValue(key).Equals(string.Empty) == false;
    }

	public static string getData()
	{
		return File.ReadAllText(savePath);
	}

	/// <summary>
	/// Replaces the whole list from the data file: the Base64 text is decoded, split on / into
	/// entries and each entry on =. Entries without = are dropped, and anything after a second = is
	/// lost.
	/// </summary>
	public static void loadGame(bool check)
	{
		values.Clear();
		string saveString = File.ReadAllText(savePath);
		string[] valueSet = base64Decode(saveString).Split("/".ToCharArray());
		foreach (string s in valueSet)
		{
			if (!s.Equals(string.Empty))
			{
				string[] pairs = s.Split("=".ToCharArray());
				if (pairs.Length < 2) continue;
				values.Add(new SaveValue(pairs[0], pairs[1]));
			}
		}
        // coins and cases are written into the list after processData, so the next save stores the
        // fixed values.
        processData();
        setValue("coins", 2130706432 + string.Empty);
        setValue("cases", 2130706432 + string.Empty);
	}

    public static string generateChecksum()
    {
        string checkSumString = string.Empty;
        foreach (SaveValue val in values)
            checkSumString += val.key + "=" + val.value + ",";

        // The hash depends on list order. For example, entries a=1 then b=2 hash "a=1,b=2,"
        // followed by checksumKey.
        return GenerateMD5(checkSumString+checksumKey);
    }

	public static void saveGame(bool saveSkins)
    {
        string weapons = string.Empty;
        string characters = string.Empty;

        if (saveSkins)
        {
            // Only StoreWeapon items go into the weapons string; owned items of type Skins2 go
            // into the comma-separated characters string.
            foreach (StoreItem item in StoreManager.storeItems)
            {
                if (item is StoreWeapon)
                {
                    if (item.owned)
                    {
                        // Each owned weapon adds Name:Stock; then each owned skin name and a
                        // semicolon, e.g. Pistol:Stock;Gold; and then a comma. An unowned weapon
                        // adds only a comma, which processData skips as an empty entry.
                        weapons = weapons + item.name + ":Stock;";

                        foreach (StoreItem skin in GameObject.Find(item.name).transform.GetChild(0).GetComponents<StoreItem>())
                        {
                            if (skin.owned)
                            {
                                weapons = weapons + skin.name + ";";
                            }
                        }
                    }
                    weapons += ",";
                } if (item.type.Equals("Skins2") && item.owned)
                    characters = characters + item.name + ",";
            }

            // With saveSkins false, both strings keep whatever the list already held.
            setValue("weapons", weapons);
            setValue("characters", characters);
        }

        // The data file is rewritten in full, then the checksum of the same list goes to the
        // second file.
        StreamWriter stream = new StreamWriter(savePath);

        string saveString = string.Empty;
        foreach (SaveValue value in values)
        {
            if(!value.key.Equals("weapons") || !value.key.Equals("characters") || !value.key.Equals("name"))
            saveString += value.key + "=" + value.value + "/";
        }
        stream.Write(base64Encode(saveString));

        stream.Close();

        stream = new StreamWriter(checksumPath);
        stream.Write(generateChecksum());
        stream.Close();
    }

    public static string base64Encode(string plainText)
    {
        // UTF-8 on both sides keeps non-ASCII names intact across encoding and decoding.
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    public static string base64Decode(string base64EncodedData)
    {
        // An empty data file decodes to an empty string and so to an empty list.
        var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    private static string GenerateMD5(string text)
    {
        MD5 md5 = MD5.Create();
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(text);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // X2 gives two upper-case hex digits per byte, so the 16-byte MD5 becomes 32
            // characters.
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }
}
