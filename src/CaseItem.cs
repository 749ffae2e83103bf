/*
 * Describes one prize a case can hold: a weapon, weapon skin, skin or coin amount, with a name, a
 * quantity and, for weapon skins, the owning weapon. The factory methods build items from names or
 * store entries. serialize and parseString turn an item into a comma-separated line and back, so
 * items can be kept in saved values.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class CaseItem
{
	public string name = string.Empty;
	public enum Type
	{
		Weapon,
		WeaponSkin,
		Skin,
		Coins
	}
	public Type type;
	public int quantity = 1;
	public string weapon = string.Empty;
	
	public CaseItem(Type type, string name)
	{
		this.type = type;
		this.name = name;
	}
	public CaseItem(Type type, string name, int quantity)
	{
		this.type = type;
		this.name = name;
		this.quantity = quantity;
	}
	public CaseItem(Type type, string name, string weapon)
	{
		this.type = type;
		this.name = name;
		this.weapon = weapon;
	}
	public CaseItem(Type type, string name, int quantity, string weapon)
	{
		this.type = type;
		this.name = name;
		this.quantity = quantity;
		this.weapon = weapon;
	}

	/// <summary>
	/// Store types other than the four listed keep the type Weapon, and quantity stays 1. Only
	/// weapon skins copy the parent entry's name into weapon.
	/// </summary>
	public static CaseItem fromStoreItem(StoreItem item)
	{
		CaseItem caseItem = new CaseItem(Type.Weapon, string.Empty);
		switch (item.type)
		{
		case "Primary":
			caseItem.type = Type.Weapon;
			break;
		case "Secondary":
			caseItem.type = Type.Weapon;
			break;
		case "Skins2":
			caseItem.type = Type.Skin;
			break;
		case "WeaponSkin":
			caseItem.type = Type.WeaponSkin;
			break;
		}
		caseItem.name = item.name;

		if (caseItem.type.Equals(Type.WeaponSkin))
		{
			caseItem.weapon = item.parent.name;
		}

		return caseItem;
	}
	/// <summary>
	/// Reverses serialize: the fields are type code, name, quantity and weapon. For example
	/// "1,Knife,1," splits into four fields with an empty weapon. An unknown type code falls back
	/// to Coins.
	/// </summary>
	public static CaseItem parseString(string text)
	{
		string[] fields = text.Split(",".ToCharArray());
		int typeVal = int.Parse(fields[0]);
		Type type = Type.Coins;
		switch (typeVal)
		{
		case 1:
			type = Type.Weapon;
			break;
		case 2:
			type = Type.WeaponSkin;
			break;
		case 3:
			type = Type.Skin;
			break;
		case 4:
			type = Type.Coins;
			break;
		}
		string name = fields [1];
		int quantity = int.Parse (fields [2]);
		string wepName = fields [3];
		return new CaseItem (type, name, quantity, wepName);
	}

	/// <summary>
	/// Codes 1 to 4 match those read by parseString. The weapon field is written even when it is
	/// empty, which keeps the trailing comma that parseString expects.
	/// </summary>
	public string serialize()
	{
		int typeVal = 1;
		switch (type)
		{
		case Type.Weapon:
			typeVal = 1;
			break;
		case Type.WeaponSkin:
			typeVal = 2;
			break;
		case Type.Skin:
			typeVal = 3;
			break;
		case Type.Coins:
			typeVal = 4;
			break;
		}
		return string.Empty + typeVal + "," + name + "," + quantity + "," + weapon;
	}

	public static CaseItem createWeapon(string name)
	{
		return new CaseItem (Type.Weapon, name);
	}
	public static CaseItem createWeaponSkin(string name, string weapon)
	{
		return new CaseItem (Type.WeaponSkin, name, weapon);
	}
	public static CaseItem createSkin(string name)
	{
		return new CaseItem (Type.Skin, name);
	}
	public static CaseItem createCoins(int quantity)
	{
		return new CaseItem (Type.Coins, quantity + " " + Localization.getPhrase ("menu.coins"), quantity);
	}
}
