/*
 * Runs the case-opening screen: it keeps four potential items, builds a scrolling strip of twelve
 * item frames, picks the prize and awards it. openCase spends a saved case and calls fillCase,
 * which mixes the potential items with store items and coin bonuses; it then rerolls the potential
 * items. While opening is set, Update scrolls the strip and slows it toward a random landing
 * point, then shows the win panel and calls giveReward. Potential items are saved as potItem0 to
 * potItem3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random=UnityEngine.Random;

public class CaseManager : MonoBehaviour
{
	public GameObject caseAction;
	public GameObject casePrompt;
	public GameObject caseWin;
	public GameObject caseBottom;
	public GameObject backButton;
	public GameObject buyCases;

	public static CaseManager instance;

	public Transform[] potItemsObjs = new Transform[4];
	public CaseItem[] potItems = new CaseItem[4];
	/// <summary>
	/// caseItems[i] is shown by caseObjs[i], and fillCase rebuilds both; slot 1 holds the prize
	/// that Update awards.
	/// </summary>
	public CaseItem[] caseItems = new CaseItem[12];
	public Transform[] caseObjs = new Transform[12];
	public bool rolling = false;
	public float timer = 0;
	private float duration = 5.2f;
	/// <summary>
	/// factor scales movement to screen width against 800 pixels, so a 1600-wide screen moves the
	/// strip twice as far per frame.
	/// </summary>
	private float factor = 1f;
	private float speed = 6f;

	private bool opening = false;
	private float landing = 0f;
	/// <summary>
	/// The frame furthest to the right; a frame that scrolls off the left is placed 119 units past
	/// it and then becomes lastCase.
	/// </summary>
	private Transform lastCase;
	private CaseItem wonItem;
	private bool nearEnd;

	void Start()
	{
		instance = this;
		factor = Screen.width / 800f;
		AdColony.OnAdAvailabilityChange = OnAdAvailabilityChange;
	}
	public void initialize()
	{
		if (!Saving.hasValue("potItem0"))
		{
			generatePotentialItems ();
		}
		else
		{
			loadPotentialItems();
		}
	}

	private void OnAdAvailabilityChange(bool avail, string zoneId)
	{
		// Only the two case zones matter. Child 5 is shown when a video is available and child 6
		// otherwise.
		if(zoneId.Equals(MyV4VC.zoneId) || zoneId.Equals(MyV4VC.caseZone))
		{
			if(avail)
			{
				caseBottom.transform.GetChild(5).gameObject.SetActive(true);
				caseBottom.transform.GetChild(6).gameObject.SetActive(false);
			}
			else
			{
				caseBottom.transform.GetChild(6).gameObject.SetActive(true);
				caseBottom.transform.GetChild(5).gameObject.SetActive(false);
			}
		}
		Debug.Log("Ad Availability Changed to available=" + avail + " In zone: " + zoneId );
	}

	void Update()
	{
		if (opening)
		{
			// The strip keeps moving while still rolling, or while frame 1 lies outside the window
			// from 95.4, where the win band starts, to landing. It stops only once frame 1 drifts
			// into that window.
			if(rolling || caseObjs[1].GetComponent<RectTransform>().anchoredPosition.x >= landing || caseObjs[1].GetComponent<RectTransform>().anchoredPosition.x <= 95.4f)
			{
				// The strip runs at full speed while timer is above 0.2, which is about five
				// seconds from duration 5.2.
				if(timer > 0.2f)
				{
					timer -= Time.deltaTime;
				}
				else
				{
					rolling = false;
					
					// Slowing starts once frame 4 is past x 850. The target speed is 0.1 plus the
					// distance from frame 1 to landing over 500: frame 1 at 650 with landing at
					// 150 aims for 1.1, and at landing it aims for 0.1.
					if(caseObjs[4].GetComponent<RectTransform>().anchoredPosition.x > 850f || nearEnd)
					{
						speed = Mathf.Lerp(speed, 0.1f + (caseObjs[1].GetComponent<RectTransform>().anchoredPosition.x-landing) / 500f, Time.deltaTime * 3f);
						nearEnd = true;
					}
				}
				
				for (int i=0; i<caseObjs.Length; i++)
				{
					Transform trans = caseObjs[i];
					
					// Frames past world x -200 wrap to the right end, which makes the strip
					// endless. When frame 0 wraps, lastCase is normally frame 11, which has not
					// moved yet this frame, so frame 0 moves too to keep the 119 spacing.
					if(trans.position.x < -200)
					{
						trans.GetComponent<RectTransform>().anchoredPosition = new Vector3(lastCase.GetComponent<RectTransform>().anchoredPosition.x + 119f, 0f);
						lastCase = trans.transform;
						if(i == 0)
						{
							trans.Translate(new Vector2(-(speed*factor) * (Time.deltaTime*100), 0f));
						}
					}
					else
					{
						trans.Translate(new Vector2(-(speed*factor) * (Time.deltaTime*100), 0f));
					}
				}
				return;
			}

			// Reached when rolling is over and frame 1 sits between 95.4 and landing. Whichever
			// frame is found in the 95.4 to 213.6 band, the prize taken is caseItems[1].
			for(int i=0; i<caseObjs.Length; i++)
			{
				if(caseObjs[i].GetComponent<RectTransform>().anchoredPosition.x > 95.4f)
				{
					if(caseObjs[i].GetComponent<RectTransform>().anchoredPosition.x < 213.6f)
					{
						print ("Landed on case " + (i+1));
						wonItem = caseItems[1];
					}
				}
			}
			// Clearing opening stops this block from running again, so giveReward runs once per
			// case.
			opening = false;
			caseWin.SetActive(true);
			Transform panel = caseWin.transform;
			CaseItem item = wonItem;
			if (item.type == CaseItem.Type.Weapon || item.type == CaseItem.Type.Skin)
			{
				// Sprites are looked up by name with spaces removed, for example "Red Dot" loads
				// "RedDot". When no sprite is found, the panel keeps its previous one.
				Sprite tSprite = Resources.Load<Sprite>(item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					panel.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				panel.GetChild(1).GetComponent<Text>().text = Localization.getPhrase("menu.youwona") + " " + item.name + (item.type == CaseItem.Type.Skin ? " " + Localization.getPhrase("menu.skin") : string.Empty) + "!";
			}
			if (item.type == CaseItem.Type.WeaponSkin)
			{
				// The sprite name joins the weapon and the skin with an underscore, for example
				// "Rifle_GoldStripe".
				Sprite tSprite = Resources.Load<Sprite>(item.weapon.Replace(" ", string.Empty) + "_" + item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					panel.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				panel.GetChild(1).GetComponent<Text>().text = Localization.getPhrase("menu.youwona") + " " + item.weapon + " - " + item.name + "!";
			}
			if (item.type == CaseItem.Type.Coins)
			{
				Sprite tSprite = Resources.Load<Sprite>("Coins");
				if (tSprite)
				{
					panel.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				panel.GetChild(1).GetComponent<Text>().text = Localization.getPhrase("menu.youwona") + " " + item.quantity + " " + Localization.getPhrase("menu.coinbonus") + "!";
			}
			panel.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2 (150f, 150f);
			giveReward ();
		}
	}
	public void openBuyCases()
	{
		buyCases.GetComponent<Animator> ().SetTrigger ("open");
	}
	public void closeBuyCases()
	{
		buyCases.GetComponent<Animator> ().SetTrigger ("close");
	}
	/// <summary>
	/// Coins are added straight to the saved count. Other prizes are matched to a store entry and
	/// marked owned, or an error message is shown if none matches. The game is saved either way.
	/// </summary>
	public void giveReward()
	{
		if (wonItem.type == CaseItem.Type.Coins)	{
			Saving.incrementValue ("coins", wonItem.quantity);
			MenuHandler.instance.refreshInfo ();
		}
		if(wonItem.type == CaseItem.Type.Skin || wonItem.type == CaseItem.Type.Weapon)
		{
			StoreItem item = StoreManager.itemByName (wonItem.name);
			if (item != null) {
				item.owned = true;
			} else {
				Util.showMessage (Localization.getPhrase ("menu.error"));
			}
		}
		if(wonItem.type == CaseItem.Type.WeaponSkin)
		{
			StoreItem item = StoreManager.getWeaponSkin (wonItem.weapon, wonItem.name);
			if (item != null) {
				item.owned = true;
			} else {
				Util.showMessage (Localization.getPhrase ("menu.error"));
			}
		}
		Saving.saveGame (true);
	}
	public void continueDialogue()
	{
		caseWin.SetActive (false);
		caseAction.SetActive (false);
		casePrompt.SetActive (true);
		displayPotentialItems ();
		backButton.SetActive (true);
		MenuHandler.instance.onLoad ("Case");
	}

	public void openCase()
	{
		int cases = int.Parse (Saving.getValue ("cases"));
		if (cases >= 1)
		{
			// The case is spent and saved before the strip is built. fillCase must run before
			// generatePotentialItems because it copies the current potItems into the strip; the
			// new set is for the next case.
			Saving.incrementValue ("cases", -1);
			Saving.saveGame(false);
			fillCase();
			casePrompt.SetActive(false);
			caseAction.SetActive(true);
			generatePotentialItems ();
		}
		else
		{
			Util.showMessage(Localization.getPhrase("menu.nocases"));
		}
	}
	public void fillCase()
	{
		caseItems = new CaseItem[12];
		// win runs from 0 to 100. Values of 90 and up (11 of 101) set rareInd from 0 to 3, which
		// names the potential item allowed into slot 1.
		int win = UnityEngine.Random.Range(0, 101);
		int rareInd = -1;
		if (win >= 90)
		{
			rareInd = UnityEngine.Random.Range(0, 4);
		}
		int num1 = -1;
		int num2 = -1;
		int num3 = -1;
		int num4 = -1;
		// num1 to num4 are four distinct slots. Slot 1 is refused unless rareInd names that
		// number: rareInd 0 forces num1 into slot 1, while 1 to 3 only let it be drawn by chance.
		if(rareInd == 0)
		{
			num1 = 1;
		}
		else
		{
			while(num1 == 1 || num1 == -1)
			{
				num1 = UnityEngine.Random.Range(0, 12);
			}
		}
		while(num2 == -1 || num2 == num1 || ((rareInd != 1 && num2 == 1)))
		{
			num2 = UnityEngine.Random.Range(0, 12);
		}
		while(num3 == -1 || num3 == num2 || num3 == num1 || ((rareInd != 2 && num3 == 1)))
		{
			num3 = UnityEngine.Random.Range(0, 12);
		}
		while(num4 == -1 || num4 == num3 || num4 == num2 || num4 == num1 || ((rareInd != 3 && num4 == 1)))
		{
			num4 = UnityEngine.Random.Range(0, 12);
		}
		if (potItems.Length < 3) {
			loadPotentialItems ();
			return;
		}
		if (num1 == 1 || num2 == 1 || num3 == 1 || num4 == 1)
		{
			print ("win rare: " + win);
			if(num1 == 1)
			{
				print ("num1");
			}
			if(num2 == 1)
			{
				print ("num2");
			}
			if(num3 == 1)
			{
				print ("num3");
			}
			if(num4 == 1)
			{
				print ("num4");
			}
		}
		caseItems[num1] = potItems[0];
		caseItems[num2] = potItems[1];
		caseItems[num3] = potItems[2];
		caseItems[num4] = potItems[3];
		
		// The other slots take entries from notOwnedUnder(149), up to four counting slot 1, and
		// coin bonuses for the rest. With potential items at 0, 3, 5 and 9 and win 85, store items
		// go to 1, 2, 4 and 6 and coins to 7, 8, 10 and 11.
		List<StoreItem> list = StoreManager.notOwnedUnder(149);
		int number = 0;
		for(int i=0; i<caseItems.Length; i++)
		{
			if(i == num1 || i == num2 || i == num3 || i == num4)
			{
				continue;
			}
			if (i == 1 && win > 80 && list.Count > 0) {
				caseItems[i] = CaseItem.fromStoreItem(list[Random.Range(0, list.Count)]);
				number++;
			} else if (i == 1 && win <= 80) {
				caseItems[i] = randomCoinBonus();
			} else if(list.Count > 0 && number < 4) {
				caseItems[i] = CaseItem.fromStoreItem(list[Random.Range(0, list.Count)]);
				number++;
			} else {
				caseItems[i] = randomCoinBonus();
			}
		}
		
		// Old frames are destroyed and twelve new ones are laid out 119 units apart from x 0. The
		// frames of the potential items are tinted red.
		Transform parent = caseAction.transform.GetChild (0);
		for (int i = 0; i < parent.childCount; i++)
		{
			Destroy(parent.GetChild(i).gameObject);
		}
		for(int i=0; i<caseItems.Length; i++)
		{
			Transform trans = ((GameObject)Instantiate(Resources.Load("ItemFrame2"))).transform;
			trans.SetParent(parent);
			trans.GetComponent<RectTransform>().anchoredPosition = new Vector3((0) + (i*119), 0f);
			trans.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
			if(i == num1 || i == num2 || i == num3 || i == num4)
			{
				trans.GetComponent<Image>().color = Util.rgbToColor(255, 0, 0);
			}
			CaseItem item = caseItems[i];
			if (item.type == CaseItem.Type.Weapon || item.type == CaseItem.Type.Skin)
			{
				Sprite tSprite = Resources.Load<Sprite>(item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					trans.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				trans.GetChild(1).GetChild(0).GetComponent<Text>().text = item.name;
			}
			if (item.type == CaseItem.Type.WeaponSkin)
			{
				Sprite tSprite = Resources.Load<Sprite>(item.weapon.Replace(" ", string.Empty) + "_" + item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					trans.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				trans.GetChild(1).GetChild(0).GetComponent<Text>().text = item.weapon + " - " + item.name;
			}
			if (item.type == CaseItem.Type.Coins)
			{
				Sprite tSprite = Resources.Load<Sprite>("Coins");
				if (tSprite)
				{
					trans.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				trans.GetChild(1).GetChild(0).GetComponent<Text>().text = item.name;
			}
			caseObjs[i] = trans;
			if(i == caseObjs.Length-1)
			{
				lastCase = trans.transform;
			}
		}
		rolling = true;
		timer = duration;
		opening = true;
		// landing lies inside the 95.4 to 213.6 win band, so frame 1 comes to rest at a random
		// spot in it.
		landing = UnityEngine.Random.Range(97f, 208.6f);
		speed = 6f;
		nearEnd = false;
		backButton.SetActive (false);
		print (landing);
	}
	/// <summary>
	/// Each of the ten cases is equally likely. 5, 10 and 15 appear twice and 20 to 35 once, giving
	/// an average of 17 coins.
	/// </summary>
	public CaseItem randomCoinBonus()
	{
		int number = 0;
		switch (Random.Range(0, 10))
		{
		case 0:
			number = 10;
			break;
		case 1:
			number = 25;
			break;
		case 2:
			number = 35;
			break;
		case 3:
			number = 5;
			break;
		case 4:
			number = 15;
			break;
		case 5:
			number = 30;
			break;
		case 6:
			number = 15;
			break;
		case 7:
			number = 10;
			break;
		case 8:
			number = 5;
			break;
		case 9:
			number = 20;
			break;
		}
		return CaseItem.createCoins (number);
	}
	/// <summary>
	/// Shows the case-zone video, then replaces and saves all four potential items. Does nothing
	/// when no video is available.
	/// </summary>
	public void rerollPotentialItems()
	{
		if (AdColony.IsVideoAvailable (MyV4VC.caseZone))
		{
			AdColony.ShowVideoAd (MyV4VC.caseZone);
			generatePotentialItems ();
			displayPotentialItems ();
		}
	}
	public void displayPotentialItems()
	{
		if (potItems [0] == null) {
			generatePotentialItems ();
		}

		// Fills the first four children of the CaseItems object in slot order, with the same
		// sprite naming as the strip.
		Transform parent = GameObject.Find ("CaseItems").transform;
		for (int i=0; i<4; i++)
		{
			CaseItem item = potItems[i];
			Transform obj = parent.GetChild(i);

			if (item.type == CaseItem.Type.Weapon || item.type == CaseItem.Type.Skin)
			{
				Sprite tSprite = Resources.Load<Sprite>(item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					obj.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				obj.GetChild(1).GetChild(0).GetComponent<Text>().text = item.name;
			}
			if (item.type == CaseItem.Type.WeaponSkin)
			{
				Sprite tSprite = Resources.Load<Sprite>(item.weapon.Replace(" ", string.Empty) + "_" + item.name.Replace(" ", string.Empty));
				if (tSprite)
				{
					obj.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				obj.GetChild(1).GetChild(0).GetComponent<Text>().text = item.weapon + " - " + item.name;
			}
			if (item.type == CaseItem.Type.Coins)
			{
				Sprite tSprite = Resources.Load<Sprite>("Coins");
				if (tSprite)
				{
					obj.GetChild(0).GetComponent<Image>().sprite = tSprite;
				}
				obj.GetChild(1).GetChild(0).GetComponent<Text>().text = item.name;
			}
		}
	}
	public void generatePotentialItems()
	{
		// Each slot picks a kind: primary, secondary, weapon skin, skin or coins. A fully owned
		// kind, or a name still repeated after ten redraws, repeats the slot through i--. continue
		// skips the save line.
		for (int i = 0; i < 4; i++)
		{
			int type = Random.Range(0, 5);
			switch (type)
			{
				case 0:
				if (StoreManager.ownsAllOfType("Primary"))
				{
					i--;
					continue;
				}
				StoreItem item = StoreManager.randomNotOwned("Primary");
				if (!itemIsOk (item)) {
					for (int j = 0; j < 10 && !itemIsOk (item); j++, item = StoreManager.randomNotOwned ("Primary")) { }
				}
				if (!itemIsOk (item)) {
					i--;
					continue;
				}
				potItems [i] = CaseItem.createWeapon (item.name);
				break;
				
				case 1:
				if (StoreManager.ownsAllOfType("Secondary"))
				{
					i--;
					continue;
				}
				item = StoreManager.randomNotOwned("Secondary");
				if (!itemIsOk (item)) {
					for (int j = 0; j < 10 && !itemIsOk (item); j++, item = StoreManager.randomNotOwned ("Secondary")) { }
				}
				if (!itemIsOk (item)) {
					i--;
					continue;
				}
				potItems [i] = CaseItem.createWeapon (item.name);
				break;
				
				case 2:
				if (StoreManager.ownsAllOfType("WeaponSkin"))
				{
					i--;
					continue;
				}
				item = StoreManager.randomNotOwned("WeaponSkin");
				if (!itemIsOk (item)) {
					for (int j = 0; j < 10 && !itemIsOk (item); j++, item = StoreManager.randomNotOwned ("WeaponSkin")) { }
				}
				if (!itemIsOk (item)) {
					i--;
					continue;
				}
				potItems [i] = CaseItem.createWeaponSkin (item.name, item.parent.name);
				break;
				
				case 3:
				if (StoreManager.ownsAllOfType("Skins2"))
				{
					i--;
					continue;
				}
				item = StoreManager.randomNotOwned("Skins2");
				if (!itemIsOk (item)) {
					for (int j = 0; j < 10 && !itemIsOk (item); j++, item = StoreManager.randomNotOwned ("Skins2")) { }
				}
				if (!itemIsOk (item)) {
					i--;
					continue;
				}
				potItems[i] = CaseItem.createSkin(item.name);
				break;
				
				case 4:
				int amount = 0;
				// The coin amount is 100, 200, 250, 350 or 400, each equally likely.
				switch (Random.Range(0, 5))
				{
					case 0:
						amount = 100;
						break;
					case 1:
						amount = 250;
						break;
					case 2:
						amount = 400;
						break;
					case 3:
						amount = 200;
						break;
					case 4:
						amount = 350;
						break;
				}
				potItems[i] = CaseItem.createCoins(amount);
				break;
			}
			// The potItem keys are the ones that initialize checks and loadPotentialItems reads.
			Saving.setValue ("potItem" + i, potItems [i].serialize ());
		}
		Saving.saveGame (false);
	}
	public void loadPotentialItems()
	{
		for (int i=0; i<4; i++){
			string data = Saving.getValue("potItem"+i);
			potItems[i] = CaseItem.parseString(data);
		}

	}
	/// <summary>
	/// Returns false when any filled slot already has this exact name. During regeneration, slots
	/// not yet refilled still hold the old set, so those names are refused too.
	/// </summary>
	public bool itemIsOk(StoreItem item)
	{
		for (int i = 0; i < 4; i++)
		{
			if ((potItems[i] != null) && potItems[i].name.Equals(item.name))
			{
				return false;
			}
		}
		return true;
	}
	
}
