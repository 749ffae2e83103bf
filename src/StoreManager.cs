using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The store of the menu scene: the catalog of StoreItems, the lookups the save, cases and codes
/// use, and the store screen, where a click equips an owned item or buys an unowned one.
///
/// What the menu scene must hold:
/// - The catalog: one active object per item, with a StoreItem component whose name, type, cost
///   and levelUnlocked are set (StoreWeapon and StoreBooster take their object's name). Types:
///   "Primary", "Secondary", "Melee", "Equipment" (weapons: StoreWeapon, object named like the
///   weapon, e.g. "Pistol"), "Perk", "Skins2" (characters, object named like the character) and
///   "WeaponSkin". Every StoreWeapon, a grenade too, has a first child that holds its skins as
///   StoreItem components of type "WeaponSkin" (Saving reads that child; it may hold none); their
///   parent is set to the weapon here when left unset. storeItems is collected from the scene on first use after this Awake.
/// - "StoreContent": an active object (with RectTransform) on the Store menu; the cards go in it.
/// - Prefab "StoreCard" (Resources.Load): root with RectTransform, Image and Button (the click);
///   children in this order: 0 "Name" Text, 1 "Icon" Image, 2 "Cost" Text, 3 "Edit" Button (shown
///   only on the player's custom skins, opens the skin creator).
/// The store's tab buttons call populateContent with a type name.
/// </summary>
public class StoreManager : MonoBehaviour
{
	public static StoreManager instance;
	public static List<StoreItem> ownedWeapons = new List<StoreItem>();
	private static List<StoreItem> items;

	void Awake()
	{
		instance = this;
		// A new menu scene has a new catalog; it is collected again on first use.
		items = null;
	}

	/// <summary>
	/// Every StoreItem of the menu scene, weapon skins too. The list outlives the scene, so the
	/// match scene can still read names from it.
	/// </summary>
	public static List<StoreItem> storeItems
	{
		get
		{
			if (items == null)
			{
				items = new List<StoreItem>(FindObjectsOfType<StoreItem>());
				foreach (StoreItem item in items)
				{
					if (item is StoreWeapon && item.transform.childCount > 0)
					{
						foreach (StoreItem skin in item.transform.GetChild(0).GetComponents<StoreItem>())
						{
							if (skin.parent == null)
							{
								skin.parent = item;
							}
						}
					}
				}
			}
			return items;
		}
	}

	/// <summary>
	/// Weapon skins are left out, since their names (e.g. "Stock") repeat across weapons.
	/// </summary>
	public static StoreItem itemByName(string name)
	{
		foreach (StoreItem item in storeItems)
		{
			if (item.type != "WeaponSkin" && item.name == name)
			{
				return item;
			}
		}
		return null;
	}

	public static StoreItem getWeaponSkin(string weapon, string skin)
	{
		foreach (StoreItem item in storeItems)
		{
			if (item.type == "WeaponSkin" && item.parent != null && item.parent.name == weapon && item.name == skin)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Unowned items cheaper than cost, of the kinds a case can award and the save keeps: weapons,
	/// skins of owned weapons and characters.
	/// </summary>
	public static List<StoreItem> notOwnedUnder(int cost)
	{
		return storeItems.FindAll(item => !item.owned && item.cost < cost && (item is StoreWeapon || item.type == "WeaponSkin" && item.parent.owned || item.type == "Skins2"));
	}

	public static bool ownsAllOfType(string type)
	{
		return !storeItems.Exists(item => item.type == type && !item.owned);
	}

	public static StoreItem randomNotOwned(string type)
	{
		return randomOf(storeItems.FindAll(item => item.type == type && !item.owned && (item.parent == null || item.parent.owned)));
	}

	public static StoreItem randomOfType(string type)
	{
		return randomOf(storeItems.FindAll(item => item.type == type));
	}

	private static StoreItem randomOf(List<StoreItem> list)
	{
		return list.Count > 0 ? list[Random.Range(0, list.Count)] : null;
	}

	/// <summary>
	/// Fills the store screen with a card per available item of the type; for "Skins2" the
	/// player's custom skins follow.
	/// </summary>
	public void populateContent(string type)
	{
		Transform content = GameObject.Find("StoreContent").transform;
		for (int i = 0; i < content.childCount; i++)
		{
			Destroy(content.GetChild(i).gameObject);
		}
		int count = 0;
		foreach (StoreItem item in storeItems)
		{
			if (item.type != type || !item.available)
			{
				continue;
			}
			Transform card = addCard(content, count++, item.type == "WeaponSkin" ? item.parent.name + " - " + item.name : item.name, getIcon(item), getCostText(item));
			card.GetComponent<Button>().onClick.AddListener(() => click(item));
		}
		if (type == "Skins2")
		{
			foreach (CustomSkin skin in SkinCreator.instance.customSkins)
			{
				bool used = Saving.getValue("useCustomSkin").Equals("true") && Saving.getValue("character").Equals(skin.name);
				Transform card = addCard(content, count++, skin.name, getFace(skin.getTexture()), used ? "Equipped" : "Custom");
				card.GetComponent<Button>().onClick.AddListener(() => useCustomSkin(skin));
				card.GetChild(3).gameObject.SetActive(true);
				card.GetChild(3).GetComponent<Button>().onClick.AddListener(() => SkinCreator.instance.open(skin));
			}
		}
		content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, count * 60 + 20);
	}

	private Transform addCard(Transform content, int index, string name, Sprite icon, string cost)
	{
		Transform card = ((GameObject)Instantiate(Resources.Load("StoreCard"))).transform;
		card.SetParent(content);
		card.localScale = new Vector3(1, 1, 1);
		card.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, index * -60);
		card.GetChild(0).GetComponent<Text>().text = name;
		card.GetChild(1).GetComponent<Image>().sprite = icon;
		card.GetChild(2).GetComponent<Text>().text = cost;
		card.GetChild(3).gameObject.SetActive(false);
		return card;
	}

	/// <summary>
	/// Icons are named as MenuHandler.setSmallIcons names them: the name without spaces, and for a
	/// weapon skin "weapon_skin" without spaces.
	/// </summary>
	private Sprite getIcon(StoreItem item)
	{
		if (item.type == "WeaponSkin")
		{
			return Resources.Load<Sprite>(item.parent.name.Replace(" ", string.Empty) + "_" + item.name.Replace(" ", string.Empty));
		}
		return Resources.Load<Sprite>(item.name.Replace(" ", string.Empty));
	}

	/// <summary>
	/// The face of a skin: the 8 by 8 block at (8, 16), as setSmallIcons cuts it.
	/// </summary>
	private Sprite getFace(Texture2D skin)
	{
		Texture2D face = new Texture2D(8, 8);
		face.SetPixels(0, 0, 8, 8, skin.GetPixels(8, 16, 8, 8));
		face.filterMode = FilterMode.Point;
		face.Apply();
		return Sprite.Create(face, new Rect(0f, 0f, face.width, face.height), Vector2.zero);
	}

	private string getCostText(StoreItem item)
	{
		if (item.owned)
		{
			return isEquipped(item) ? "Equipped" : "Owned";
		}
		if (int.Parse(Saving.getValue("level")) < item.levelUnlocked)
		{
			return "Level " + item.levelUnlocked;
		}
		return item.cost + " " + Localization.getPhrase("menu.coins");
	}

	/// <summary>
	/// The save key that holds the equipped item of a type, or null for types that are not
	/// equipped (boosters).
	/// </summary>
	private static string getKey(string type)
	{
		switch (type)
		{
		case "Primary":
		case "Secondary":
		case "Melee":
		case "Equipment":
		case "Perk":
			return type.ToLower();
		case "Skins2":
			return "character";
		}
		return null;
	}

	private bool isEquipped(StoreItem item)
	{
		if (item.type == "WeaponSkin")
		{
			string weaponKey = getKey(item.parent.type);
			return weaponKey != null && Saving.getValue(weaponKey).Equals(item.parent.name) && Saving.getValue(weaponKey + "Skin").Equals(item.name);
		}
		string key = getKey(item.type);
		if (key == null || (item.type == "Skins2" && Saving.getValue("useCustomSkin").Equals("true")))
		{
			return false;
		}
		return Saving.getValue(key).Equals(item.name);
	}

	private void click(StoreItem item)
	{
		// A weapon skin is only kept in the save for an owned weapon.
		if (item.type == "WeaponSkin" && !item.parent.owned)
		{
			Util.showMessage("You need the " + item.parent.name + " first");
			return;
		}
		if (item.owned)
		{
			equip(item);
		}
		else
		{
			if (item.caseItem)
			{
				Util.showMessage("This item is only found in cases");
				return;
			}
			if (int.Parse(Saving.getValue("level")) < item.levelUnlocked)
			{
				Util.showMessage("Unlocks at level " + item.levelUnlocked);
				return;
			}
			if (int.Parse(Saving.getValue("coins")) < item.cost)
			{
				Util.showMessage("Not enough coins");
				return;
			}
			Saving.incrementValue("coins", -item.cost);
			item.owned = true;
			MenuHandler.instance.refreshInfo();
		}
		Saving.saveGame(true);
		MenuHandler.instance.setSmallIcons();
		populateContent(item.type);
	}

	/// <summary>
	/// Writes the item under its type's save key; a weapon skin also equips its weapon, and a
	/// newly equipped weapon starts with its Stock skin.
	/// </summary>
	private void equip(StoreItem item)
	{
		if (item.type == "WeaponSkin")
		{
			string weaponKey = getKey(item.parent.type);
			if (weaponKey != null)
			{
				Saving.setValue(weaponKey, item.parent.name);
				Saving.setValue(weaponKey + "Skin", item.name);
			}
			return;
		}
		string key = getKey(item.type);
		if (key == null)
		{
			return;
		}
		if ((item.type == "Primary" || item.type == "Secondary" || item.type == "Melee") && !Saving.getValue(key).Equals(item.name))
		{
			Saving.setValue(key + "Skin", "Stock");
		}
		Saving.setValue(key, item.name);
		if (item.type == "Skins2")
		{
			Saving.setValue("useCustomSkin", "false");
		}
	}

	private void useCustomSkin(CustomSkin skin)
	{
		Saving.setValue("character", skin.name);
		Saving.setValue("useCustomSkin", "true");
		Saving.saveGame(true);
		MenuHandler.instance.setSmallIcons();
		populateContent("Skins2");
	}
}
