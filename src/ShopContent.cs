/*
 * Drives the purchase panel for one shop entry. A setup method fills the card, the stat panels and
 * the price display from either a regular shop item or an activity-store record. The player then
 * sets a purchase count by tapping or holding the up and down buttons. Confirming sends the
 * purchase to the server in a coroutine. Each setup stores the item id, type, currency, price and
 * cost type in fields that AmountUp, RefreshPurchase, CommitPurchse and the buy coroutines all
 * read, so a setup call must come first. bActivityShop decides which record and which server call
 * are used. After a purchase, the panel rebuilds itself from the stored record so that owned
 * counts and prices are reread.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using LitJson;
using Holoville.HOTween;

public class ShopContent : MonoBehaviour
{
	#region Member
	/// <summary>
	/// Found among the ancestors in Awake when not assigned in the inspector. BuyItem reads its
	/// ShopActiveTarget after a purchase.
	/// </summary>
	private SwitchContentPage Parent;
	/// <summary>
	/// Number of units the player will buy. Each setup and each finished purchase attempt set it
	/// back to 1, and AmountUp and AmountDown never leave it below 1.
	/// </summary>
	private int purchaseCount;
	/// <summary>
	/// How many the player already holds, used by AmountUp for its caps. It is -1 for a unit the
	/// player doesn't own, the total weapon count for weapons, and 0 for packs, gems and gold.
	/// </summary>
	private int itemCount;
	/// <summary>
	/// Hold-to-repeat state. onHold turns true once a press has lasted startHoldRange seconds.
	/// </summary>
	private bool onHold;
	/// <summary>
	/// Seconds between repeated steps while a button is held.
	/// </summary>
	private float modifiedRate;
	/// <summary>
	/// Number of repeated steps since the current press began. It decides the repeat interval and
	/// the step size in Update.
	/// </summary>
	private int modifiedTimes;
	/// <summary>
	/// Step size of the current press, with the sign giving the direction. It is 0 when no button
	/// is held, which makes AmountUp and AmountDown step by exactly one.
	/// </summary>
	private int modifiedRange;
	/// <summary>
	/// Record for a regular shop. RefreshContent uses it to rebuild when bActivityShop is false.
	/// </summary>
	private ClientData.ShopItem shopItem;
	/// <summary>
	/// Record for an activity store, used when bActivityShop is true.
	/// </summary>
	private ClientData.ActivityStoreContent activityShopItem;
	private int itemID;
	private ShopItemType itemType;
	private GameCurrency itemCurrency;
	/// <summary>
	/// Card object currently shown. Each setup hides it before choosing the card for the new item
	/// type.
	/// </summary>
	private GameObject ActivePrefab;
	[HideInInspector]
	public int MaxLimit = 6;
	/// <summary>
	/// AmountUp applies this cap to every item type.
	/// </summary>
	static public int ItemNumLimit = 99999;// 商品持有上限

    /// <summary>
    /// Price per unit after any sale multiplier. It is clamped to at least 1 by SetupShopContent.
    /// </summary>
    private int itemPrice = 99999;
    /// <summary>
    /// -1 means the price is paid in itemCurrency. 0 means it is paid with the item whose id is
    /// priceID, and 1 means it is paid with the skill whose id is priceID.
    /// </summary>
    private int priceType = -1;
    private int priceID = -1;

	/// <summary>
	/// Exactly one of these card prefabs becomes ActivePrefab, chosen by item type.
	/// </summary>
	public GameObject UnitCardPrefab;
	public GameObject SkillCardPrefab;
	public GameObject ItemCardPrefab;
	/// <summary>
	/// UnitStat is shown only for units, and StuffStat for every other type.
	/// </summary>
	public GameObject UnitStat;
	public GameObject StuffStat;
	public GameObject WeaponPrefab;

	public UILabel TotalPriceLabel;
	public UISprite SaleSprite;
	public UILabel PurchaseLabel;
	public UISprite CurrencySprite;
    public UISprite tradeItemSprite;
    public UISprite tradeSkillSprite;
    public UILabel CurrencyLabel;
	public UIButton CheckEquippableBtn;
    public GameObject ItemOwnObj;
    public UILabel NumPossessedLabel;

	public PurchaseThingsPage purchaseThingsPage;
	#endregion

	void Awake()
	{
		// Ancestor lookup runs only when no parent was assigned.
		if (Parent == null)
		{
			Parent = this.GetComponentInParent<SwitchContentPage>();
		}

        // The default atlases are static, so the first instance to wake captures them for all
        // instances. They serve as the fallback when an atlas loaded from the icon map is null.
        if (defaultItemAtlas == null)
        {
            defaultItemAtlas = tradeItemSprite.atlas;
        }

        if (defaultSkillAtlas == null)
        {
            defaultSkillAtlas = tradeSkillSprite.atlas;
        }

	}
	// Use this for initialization
	void Start()
	{

    }

	// Update is called once per frame
	void Update()
	{
		// startPress holds float.MaxValue while nothing is pressed, so the elapsed time is
		// negative and neither branch fires. After 0.35 s of holding, repeating begins.
		if (!onHold && Time.realtimeSinceStartup - startPress >= startHoldRange)
		{
			onHold = true;
		}
		// One repeated step happens each time modifiedRate has elapsed. Resetting startPress
		// starts the wait for the next step.
		if (onHold && Time.realtimeSinceStartup - startPress >= modifiedRate)
		{
			startPress = Time.realtimeSinceStartup;
			modifiedTimes++;
			// The interval lengthens as the hold goes on: 0.08 s for repeats 1 to 10, 0.14 s for
			// repeats 11 to 20, then 0.25 s.
			if (modifiedTimes > 30)
			{
				this.modifiedRate = modifiedRate_Thou;
			}
			else if (modifiedTimes > 20)
			{
				this.modifiedRate = modifiedRate_Hund;
			}
			else if (modifiedTimes > 10)
			{
				this.modifiedRate = modifiedRate_Ten;
			}

			// The step also grows: 1 for repeats 1 to 10, 10 up to 20, 100 up to 30, and 1000
			// after that. For example, the 15th repeat adds 10. If a cap is hit, AmountUp or
			// AmountDown calls OnRelease, which ends the repeating.
			if (modifiedRange > 0)
			{
				if (modifiedTimes > 30)
				{
					modifiedRange = 1000;
				}
				else if (modifiedTimes > 20)
				{
					modifiedRange = 100;
				}
				else if (modifiedTimes > 10)
				{
					modifiedRange = 10;
				}
				AmountUp();
			}
			else if (modifiedRange < 0)
			{
				if (modifiedTimes > 30)
				{
					modifiedRange = -1000;
				}
				else if (modifiedTimes > 20)
				{
					modifiedRange = -100;
				}
				else if (modifiedTimes > 10)
				{
					modifiedRange = -10;
				}
				AmountDown();
			}
		}
	}
    private bool hasBonus = false; 
	/// <summary>
	/// Fills the panel for a regular shop item. It applies any active sale multiplier, picks the
	/// card and the owned count by type, shows the cost icon, and finishes by refreshing the
	/// labels.
	/// </summary>
	public void SetupShopContent(ClientData.ShopItem sitem)
	{
		bActivityShop = false;
		if (ActivePrefab != null)
		{
			ActivePrefab.SetActive(false);
		}
		shopItem = sitem;
		itemID = sitem.id;
		itemType = sitem.type;
		itemCurrency = sitem.currency;

        itemPrice = sitem.price;

		priceType = sitem.priceType;
		priceID = sitem.priceID;

		// Only the "karma" and "normal" shop types name an activity-data type to look up a sale
		// for.
		string dataType = string.Empty;

		if (string.Equals(shopType, "karma"))
		{
			dataType = "kpShopMul";
		}
		else if (string.Equals(shopType, "normal"))
		{
			dataType = "shopMul";
		}

		// The first activity data object whose type matches gives the price multiplier. If none
		// matches, the result is null and the base price stays.
		ClientData.ActivityDataObject bouns = ClientData.instance.GetActivityDataObject((ClientData.ActivityDataObject data) =>
		{
			if (data.type != dataType)
			{
				return false;
			}
			return true;
		});
        if (bouns != null)
        { 
            // Integer arithmetic with the multiplication first. For example, price 250 with value
            // 800 gives 250*800/1000 = 200, and value 1000 leaves the price unchanged.
            itemPrice = itemPrice * bouns.value / 1000;
        }
        // The price must stay at least 1 because AmountUp divides the balance by itemPrice.
        if (itemPrice < 1)
        {
            itemPrice = 1;
        }

        // True only when a multiplier actually changed the price. RefreshPurchase then shows the
        // original price struck through above the new one.
        hasBonus = bouns != null && itemPrice != sitem.price;

		// Both trade-cost sprites are hidden until the cost branch below turns one on.
		tradeItemSprite.gameObject.SetActive(false);
		tradeSkillSprite.gameObject.SetActive(false);

		purchaseCount = 1;
		// For each type, chooses the card prefab, sets it up by id, picks the stat panel, and
		// reads the owned count that AmountUp caps against.
		switch (itemType)
		{
			case ShopItemType.Unit:
				ActivePrefab = UnitCardPrefab;
				ActivePrefab.GetComponent<UnitsCard>().Setup(itemID, UnitCardType.fulldetail, true, false);
				UnitStat.SetActive(true);
				StuffStat.SetActive(false);
				UnitObject uo = ClientData.instance.UserData.units.Find((UnitObject UO) => 
				{
					return UO.id == itemID;
				});
				// A unit's count comes from the limit field of the owned unit object, and is -1
				// when the player has no such unit.
				itemCount = (uo != null) ? uo.limit : -1;
				break;
			case ShopItemType.Skill:
				ActivePrefab = SkillCardPrefab;
				ActivePrefab.GetComponent<StuffsCard>().Setup(itemID, StuffCardType.ShortData, false);
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = ClientData.instance.GetSkillNum(itemID);
				break;
			case ShopItemType.Item:
				ActivePrefab = ItemCardPrefab;

				ActivePrefab.GetComponent<ItemCard>().Setup(itemID, StuffCardType.ShortData);

				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = ClientData.instance.GetItemNum(itemID);
				break;
			case ShopItemType.Weapon:
				ActivePrefab = WeaponPrefab;
				ActivePrefab.GetComponent<WeaponsCard>().SetUpById(itemID, WeaponCardType.store);
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				// For weapons, this is the count of all weapons held. AmountUp compares it with
				// the weapon system's limit.
				itemCount = ClientData.instance.weaponSystem.GetWeaponCount();
				break;
		}
		// Matches the type check in CheckEquippableUnits, which only acts for skills and weapons.
		CheckEquippableBtn.gameObject.SetActive(itemType == ShopItemType.Skill || itemType == ShopItemType.Weapon);

		ActivePrefab.SetActive(true);

		// A trade cost shows the icon of the cost item or skill from the external icon map. If the
		// mapped atlas fails to load, it falls back to the default atlas and the standard icon
		// name. If there is no mapping, only the sprite name changes on the current atlas. It also
		// shows how many the player holds and slides the holdings panel in.
		if (priceType != -1)
		{
			if (priceType == 0)
			{// 交易材料
				tradeItemSprite.gameObject.SetActive(true);
				tradeSkillSprite.gameObject.SetActive(false);
				CurrencySprite.gameObject.SetActive(false);

				string path, key;
				if (ClientData.extIconsMap.GetPathAndName(IconType.Item, priceID, out path, out key))
				{
					tradeItemSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
					tradeItemSprite.spriteName = key;
					if (tradeItemSprite.atlas == null)
					{
						tradeItemSprite.atlas = defaultItemAtlas;
						tradeItemSprite.spriteName = ItemCard.GetItemIconName(priceID);
					}
				}
				else
				{
					tradeItemSprite.spriteName = ItemCard.GetItemIconName(priceID);
				}
				CurrencyLabel.text = Caption.Get("Item_" + priceID.ToString());
				NumPossessedLabel.text = "x" + ClientData.instance.UserData.GetItemCount(priceID);

                OpenOwnObj();
			}
			else if (priceType == 1)
			{// 交易技能
				tradeItemSprite.gameObject.SetActive(false);
				tradeSkillSprite.gameObject.SetActive(true);
				CurrencySprite.gameObject.SetActive(false);

				string path, key;
				if (ClientData.extIconsMap.GetPathAndName(IconType.Skill, priceID, out path, out key))
				{
					tradeSkillSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
					tradeSkillSprite.spriteName = key;
					if (tradeSkillSprite.atlas == null)
					{
						tradeSkillSprite.atlas = defaultSkillAtlas;
						tradeSkillSprite.spriteName = StuffsCard.GetSkillIconName(priceID);
					}
				}
				else
				{
					tradeSkillSprite.spriteName = StuffsCard.GetSkillIconName(priceID);
				}
				CurrencyLabel.text = Caption.Get("Skill_" + priceID.ToString());
				NumPossessedLabel.text = "x" + ClientData.instance.UserData.GetSkillCount(priceID);

                OpenOwnObj();
			}
		}
		else
		{
			tradeItemSprite.gameObject.SetActive(false);
			tradeSkillSprite.gameObject.SetActive(false);
			CurrencySprite.gameObject.SetActive(true);
	
			// The sprite name comes from the enum name in lower case, so Gold gives "icon_gold".
			CurrencySprite.spriteName = "icon_" + itemCurrency.ToString().ToLower();
			CurrencyLabel.text = itemCurrency.ToString();

            // With no trade cost, the holdings panel snaps back to its rest position without a
            // tween.
            ResetOwnObj();
		}
        SaleSprite.gameObject.SetActive(bouns != null && itemPrice != sitem.price);
		RefreshPurchase();
	}
	/// <summary>
	/// Fills the panel for an activity-store record. zoneId is kept for the server request and for
	/// reopening the zone after a purchase. No sale multiplier is applied here.
	/// </summary>
	public void SetupActivityShopContent(ClientData.ActivityStoreContent sitem,int zoneId)
	{
		bActivityShop = true;
		activityItem = sitem;
		activityZoneID = zoneId;
		if (ActivePrefab != null)
		{
			ActivePrefab.SetActive(false);
		}
		activityShopItem = sitem;
		// Packs use iconID as itemID so that the item card shows the pack's icon. The server
		// request identifies the entry by shopID instead.
		if (sitem.shopType != (int)ShopItemType.Pack)
		{
			itemID = sitem.id;
		}
		else
		{
			itemID = sitem.iconID;
		}
		itemType = (ShopItemType)sitem.shopType;
	

		
		itemPrice = sitem.price;

		priceID = sitem.currencyID;

		// Maps the record's currency string to a cost type. "item" and "skill" become trade costs
		// (priceType 0 and 1), and the named currencies keep priceType -1. Any other string leaves
		// both fields as the previous setup left them.
		if (sitem.currency == "respectPoint")
		{
			itemCurrency = GameCurrency.RespectPoint;
			priceType = -1;
		}
		else if (sitem.currency == "item")
		{
			itemCurrency = GameCurrency.Gem;
			priceType = 0;
		}
		else if (sitem.currency == "skill")
		{
			itemCurrency = GameCurrency.Gem;
			priceType = 1;
		}
		else if (sitem.currency == "gold")
		{
			itemCurrency = GameCurrency.Gold;
			priceType = -1;
		}
		else if (sitem.currency == "gem")
		{
			itemCurrency = GameCurrency.Gem;
			priceType = -1;
		}
		else if (sitem.currency == "karma")
		{
			itemCurrency = GameCurrency.Karma;
			priceType = -1;
		}

		tradeItemSprite.gameObject.SetActive(false);
		tradeSkillSprite.gameObject.SetActive(false);

		purchaseCount = 1;
		switch (itemType)
		{
			case ShopItemType.Unit:
				ActivePrefab = UnitCardPrefab;
				ActivePrefab.GetComponent<UnitsCard>().Setup(itemID, UnitCardType.fulldetail, true, false);
				UnitStat.SetActive(true);
				StuffStat.SetActive(false);
				UnitObject uo = ClientData.instance.UserData.units.Find((UnitObject UO) =>
				{
					return UO.id == itemID;
				});
				itemCount = (uo != null) ? uo.limit : -1;
				break;
			case ShopItemType.Skill:
				ActivePrefab = SkillCardPrefab;
				ActivePrefab.GetComponent<StuffsCard>().Setup(itemID, StuffCardType.ShortData, false);
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = ClientData.instance.GetSkillNum(itemID);
				break;
			case ShopItemType.Item:
				ActivePrefab = ItemCardPrefab;

				ActivePrefab.GetComponent<ItemCard>().Setup(itemID, StuffCardType.ShortData);
				
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = ClientData.instance.GetItemNum(itemID);
				break;
			case ShopItemType.Weapon:
				ActivePrefab = WeaponPrefab;
				ActivePrefab.GetComponent<WeaponsCard>().SetUpById(itemID, WeaponCardType.store);
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = ClientData.instance.weaponSystem.GetWeaponCount();
				break;
			// A pack reuses the item card, then overwrites its name, info and rarity with the
			// record's own caption keys and star count.
			case ShopItemType.Pack:
				ActivePrefab = ItemCardPrefab;
				ActivePrefab.GetComponent<ItemCard>().Setup(itemID, StuffCardType.ShortData);
				ActivePrefab.GetComponent<ItemCard>().NameLabel.text = Caption.Get(sitem.name);
				ActivePrefab.GetComponent<ItemCard>().InfoLabel.text = Caption.Get(sitem.info);
				ActivePrefab.GetComponent<ItemCard>().Rare.star = sitem.rare;
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = 0;
				break;
			// Gem and gold rewards show the currency form of the item card with no info text.
			case ShopItemType.Gem:
				ActivePrefab = ItemCardPrefab;
				ActivePrefab.GetComponent<ItemCard>().SetupCurrency("Gem");
				ActivePrefab.GetComponent<ItemCard>().NameLabel.text = Caption.Get("Gem");
				ActivePrefab.GetComponent<ItemCard>().InfoLabel.text = string.Empty;
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = 0;
				break;
			case ShopItemType.Gold:
				ActivePrefab = ItemCardPrefab;
				ActivePrefab.GetComponent<ItemCard>().SetupCurrency("Gold");
				ActivePrefab.GetComponent<ItemCard>().NameLabel.text = Caption.Get("Gold");
				ActivePrefab.GetComponent<ItemCard>().InfoLabel.text = string.Empty;
				UnitStat.SetActive(false);
				StuffStat.SetActive(true);
				itemCount = 0;
				break;
		}
		CheckEquippableBtn.gameObject.SetActive(itemType == ShopItemType.Skill || itemType == ShopItemType.Weapon);

		ActivePrefab.SetActive(true);

		if (priceType != -1)
		{
			if (priceType == 0)
			{// 交易材料
				tradeItemSprite.gameObject.SetActive(true);
				tradeSkillSprite.gameObject.SetActive(false);
				CurrencySprite.gameObject.SetActive(false);

				string path, key;
				if (ClientData.extIconsMap.GetPathAndName(IconType.Item, priceID, out path, out key))
				{
					tradeItemSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
					tradeItemSprite.spriteName = key;
					if (tradeItemSprite.atlas == null)
					{
						tradeItemSprite.atlas = defaultItemAtlas;
						tradeItemSprite.spriteName = ItemCard.GetItemIconName(priceID);
					}
				}
				else
				{
					tradeItemSprite.spriteName = ItemCard.GetItemIconName(priceID);
				}
				CurrencyLabel.text = Caption.Get("Item_" + priceID.ToString());
				NumPossessedLabel.text = "x" + ClientData.instance.UserData.GetItemCount(priceID);

                OpenOwnObj();
			}
			else if (priceType == 1)
			{// 交易技能
				tradeItemSprite.gameObject.SetActive(false);
				tradeSkillSprite.gameObject.SetActive(true);
				CurrencySprite.gameObject.SetActive(false);

				string path, key;
				if (ClientData.extIconsMap.GetPathAndName(IconType.Skill, priceID, out path, out key))
				{
					tradeSkillSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
					tradeSkillSprite.spriteName = key;
					if (tradeSkillSprite.atlas == null)
					{
						tradeSkillSprite.atlas = defaultSkillAtlas;
						tradeSkillSprite.spriteName = StuffsCard.GetSkillIconName(priceID);
					}
				}
				else
				{
					tradeSkillSprite.spriteName = StuffsCard.GetSkillIconName(priceID);
				}
				CurrencyLabel.text = Caption.Get("Skill_" + priceID.ToString());
				NumPossessedLabel.text = "x" + ClientData.instance.UserData.GetSkillCount(priceID);

                OpenOwnObj();
			}
		}
		else
		{
			tradeItemSprite.gameObject.SetActive(false);
			tradeSkillSprite.gameObject.SetActive(false);
			CurrencySprite.gameObject.SetActive(true);

			CurrencySprite.spriteName = "icon_" + itemCurrency.ToString().ToLower();
			CurrencyLabel.text = itemCurrency.ToString();

            ResetOwnObj();
		}
		SaleSprite.gameObject.SetActive(itemPrice != sitem.price);
		RefreshPurchase();
	}
	/// <summary>
	/// Writes the price and count labels. With a sale, it shows the struck-through original price
	/// and the sale price per unit, using [s] markup. Otherwise it shows the total, for example
	/// price 150 at count 3 gives "450".
	/// </summary>
	public void RefreshPurchase()
	{
        if (hasBonus)
        {
            if (shopItem != null && !bActivityShop)
            {
                TotalPriceLabel.text = string.Format("[s]{0}[/s]\n{1}", shopItem.price, itemPrice );
            }
            else if (activityShopItem != null && bActivityShop)
            {
                TotalPriceLabel.text = string.Format("[s]{0}[/s]\n{1}", activityShopItem.price, itemPrice);
            }
        }
        else
        { 
            TotalPriceLabel.text = (itemPrice * purchaseCount).ToString();
        }
		PurchaseLabel.text = purchaseCount.ToString();
	}

	public void AmountUp()
	{
		// The balance the count is limited by. It is a currency amount when priceType is -1,
		// otherwise the number of the cost item or skill held.
		int havePrice = 0;
		if (priceType == -1)
		{
			if (itemCurrency == GameCurrency.Gold)
			{
				havePrice = ClientData.instance.UserData.gold;
			}
			else if (itemCurrency == GameCurrency.Gem)
			{
				havePrice = ClientData.instance.UserData.gem;
			}
			else if (itemCurrency == GameCurrency.Karma)
			{
				havePrice = ClientData.instance.UserData.karma;
			}
			else if (itemCurrency == GameCurrency.RespectPoint)
			{

			}
		}
		else if (priceType == 0)
		{
			havePrice = ClientData.instance.UserData.GetItemCount(priceID);
		}
		else if (priceType == 1)
		{
			havePrice = ClientData.instance.UserData.GetSkillCount(priceID);
		}

		// A plain tap adds one. A held press adds the current step from Update.
		purchaseCount = (modifiedRange == 0) ? purchaseCount + 1 : purchaseCount + modifiedRange;


		// The caps run in order, and each can only lower the count. They are: the activity limit
		// (-1 means none), the unit cap, the weapon limit, the global item cap, and what the
		// balance can pay. For example, with 1000 gold at price 300 and count 4, 1200 > 1000 gives
		// 1000/300 = 3.
		bool bOutOfRange = false;


		if (bActivityShop && activityItem.limit != -1 && purchaseCount > activityItem.limit)
		{
			purchaseCount = activityItem.limit;
			bOutOfRange = true;
		}
		if (itemType == ShopItemType.Unit && purchaseCount + itemCount > MaxLimit)
		{
			purchaseCount = MaxLimit - itemCount;
			bOutOfRange = true;
		}
		if (itemType == ShopItemType.Weapon && purchaseCount + itemCount > ClientData.instance.weaponSystem.GetWeaponLimit())
		{
			purchaseCount = ClientData.instance.weaponSystem.GetWeaponLimit() - itemCount;
			bOutOfRange = true;
		}
		if (purchaseCount + itemCount > ItemNumLimit)
		{
			purchaseCount = ItemNumLimit - itemCount;
			bOutOfRange = true;
		}
		if (purchaseCount * itemPrice > havePrice)
		{
			purchaseCount = havePrice / itemPrice;
			bOutOfRange = true;
		}
		// The count never drops below one, even when the balance covers none.
		if (purchaseCount < 1)
		{
			purchaseCount = 1;
			bOutOfRange = true;
		}

		RefreshPurchase();
		// Hitting any cap stops the hold repeat through OnRelease and plays the cancel sound
		// instead of the OK sound.
		if (bOutOfRange)
		{
			OnRelease();
			ButtonSFX.ins.Cancel();
		}
		else
		{
			ButtonSFX.ins.Ok();
		}
	}

	public void AmountDown()
	{
		// modifiedRange is negative while the down button is held, so Abs turns it into an amount
		// to subtract. For example, count 25 with step -10 gives 15.
		purchaseCount = (modifiedRange == 0) ? purchaseCount - 1 : purchaseCount - Mathf.Abs(modifiedRange);

		// Only the lower bound of one applies when counting down.
		bool bMinimum = false;
		if (purchaseCount < 1)
		{
			purchaseCount = 1;
			bMinimum = true;
		}

		RefreshPurchase();
		if (bMinimum)
		{
			OnRelease();
			ButtonSFX.ins.Cancel();
		}
		else
		{
			ButtonSFX.ins.Ok();
		}
	}
    /// <summary>
    /// Set by the two setup methods. It selects the record and the server call that
    /// RefreshPurchase, CommitPurchse and RefreshContent use.
    /// </summary>
    private bool bActivityShop = false;
    private ClientData.ActivityStoreContent activityItem;
    /// <summary>
    /// Activity zone id, sent as activityID and used to reopen the zone after buying.
    /// </summary>
    private int activityZoneID;
	/// <summary>
	/// Opens a confirmation showing the total (price times count) and the currency name. Confirming
	/// starts the matching buy coroutine on CoroutineHub rather than on this component.
	/// </summary>
	public void CommitPurchse()
	{
		ButtonSFX.ins.Ok();
		string currencyStr = string.Empty;
		int activityPrice = 0;
		if (priceType != -1)
		{
			// For trade costs, the currency name is the caption of the cost item or skill.
			// Activity purchases use the record price here.
			currencyStr = (priceType == 0) ? Caption.Get("Item_" + priceID.ToString()) : Caption.Get("Skill_" + priceID.ToString());
			if (bActivityShop)
			{
				activityPrice = activityShopItem.price;
			}
			else
			{
				activityPrice = itemPrice;
			}
		}
		else
		{
			if (shopItem != null && !bActivityShop)
			{
				// Regular items caption the currency enum name. Activity items caption their
				// currency string, such as "gold".
				currencyStr = Caption.Get(shopItem.currency.ToString());
				activityPrice = itemPrice;
			}
			else if (activityShopItem != null && bActivityShop)
			{
				currencyStr = Caption.Get(activityShopItem.currency.ToString());
				activityPrice = activityShopItem.price;
			}
		}

        if (bActivityShop)
        {
            // The confirm text shows the price charged (a sale's price) times the count.
            BaseLobbyMode.instance.OpenMsg(Caption.Get("KarmaPurchaseItem"), string.Format(Caption.Get("KarmaBuyCaption"), activityPrice * purchaseCount, currencyStr),
            (GameObject go) =>
            {
                CoroutineHub.GetInstance().StartCoroutine(BuyActivityItem());
            }, null);
        }
        else
        { 
            BaseLobbyMode.instance.OpenMsg(Caption.Get("KarmaPurchaseItem"), string.Format(Caption.Get("KarmaBuyCaption"), activityPrice * purchaseCount, currencyStr),
                (GameObject go) =>
                {
                    CoroutineHub.GetInstance().StartCoroutine(BuyItem());
                }, null);
        }
	}
	IEnumerator BuyActivityItem()
	{
		// The connecting page stays open through every outcome and is closed at the end.
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("activityID", activityZoneID);
		param.Add("shopID", activityItem.shopID);	
		param.Add("amount", purchaseCount);

		ServerResponseObject SRO = new ServerResponseObject();

		// The REST call's enumerator is stepped inline and its yields are passed on, so SRO is
		// filled by the time the loop ends.
		IEnumerator e = ServerUtil.RESTCall("BuyActivityItem", param, SRO);
		while (e.MoveNext())
		{
			yield return e.Current;
		}

		// A disconnect shows a network error whose confirm reloads scene 0. Other failures show
		// the result as an error code.
		if (SRO.IsFailed)
		{
			if (SRO.IsDisconnect)
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"),
					delegate(GameObject go) {
						Application.LoadLevel(0);
					});
			}
			else
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), null);
			}
		}
		else if (SRO.Result.StartsWith("error_"))
		{
			string errorStr = SRO.Result;
			if (errorStr == "error_BuyingTooMuch")
			{
				if (itemType == ShopItemType.Unit)
				{
					if (ClientData.instance.UserData.GetUnitObjByID(itemID) == null)
					{
						errorStr = Caption.Get("error_unitBuyTooMuch");
					}
					else
					{
						errorStr = Caption.Get("error_LotteryMalfunctioned");
					}
				}
				else
				{
					errorStr = Caption.Get(errorStr);
				}
			}
			else
			{
				errorStr = Caption.Get(errorStr);
			}
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), errorStr, null);
            
		}
		else
		{
			
			
			// The library and unit list are saved before user data is refreshed, so the gacha
			// result page can compare old against new.
			BaseLobbyMode.instance.oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;
			
			List<UnitObject> oldUnitObj = ClientData.instance.UserData.units;

			// Activity purchases reload user data from the server before building the success
			// message.
			e = BaseLobbyMode.instance.UpdateUserData(false);
			while (e.MoveNext())
			{
				yield return e.Current;
			}

			string successResponse = string.Empty;
			string succesTitle = string.Empty;

			

			// Packs take their name from the record. Other types build a caption key from the type
			// and id, with units using "unit": unit 12 gives "unit_12", and skill 7 gives
			// "Skill_7".
			if (activityItem.shopType == (int)ShopItemType.Pack)
			{
				successResponse = string.Format(Caption.Get("KarmaBuySuccess"), Caption.Get(activityItem.name));

			}
			else 
			{ 

				successResponse = string.Format(Caption.Get("KarmaBuySuccess"),Caption.Get((itemType == ShopItemType .Unit ?  "unit":itemType.ToString()) + "_" + itemID));

			}
			succesTitle = Caption.Get("KarmaPurchaseItem");
			// Units go to the gacha result page as one entry per copy bought. The unit queue is
			// then built and asset preloading started for the queued units.
			if (itemType == ShopItemType.Unit)
			{
				List<LotteryResponseData> inputUnits = new List<LotteryResponseData>();
				for (int i = 0; i < purchaseCount; i++)
				{
					LotteryResponseData lrd = new LotteryResponseData();
					lrd.id = itemID;
					lrd.type = (int)LotteryType.Unit;
					lrd.amount = 1;
					inputUnits.Add(lrd);
				}
				BaseLobbyMode.instance.gachaResultPage.Setup(inputUnits, oldUnitObj, BaseLobbyMode.instance.oldUnitLibrary, false, false);

                UnitShopQueue();

				CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieAllGifts(BaseLobbyMode.instance.limitCount, BaseLobbyMode.instance.unitQueue));
				// Polls every 0.1 s. The progress window opens only while progress is strictly
				// between 0 and 1 and no window is open. The loop ends once loading is done.
				while (true)
				{
					yield return new WaitForSeconds(0.1f);
					float progress = AssetManager.GetInstance().GetDLProgress();
					//when downloading
					if (progress > 0 && progress < 1 &&
						!BaseLobbyMode.instance.isWindowOpen())
					{
						BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
					}
					BaseLobbyMode.instance.SetWindowProgress(progress);
					BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
					if (AssetManager.GetInstance().DoneLoading())
					{
						break;
					}
				}
				if (BaseLobbyMode.instance.isWindowOpen())
				{
					BaseLobbyMode.instance.SetWindowProgress(1);
					BaseLobbyMode.instance.CloseWindowPage();
				}
				// A short pause follows before the unit queue is checked.
				yield return new WaitForSeconds(0.5f);
				BaseLobbyMode.instance.CheckUnitQueue();
 

			}

			BaseLobbyMode.instance.OpenMsg(succesTitle, successResponse, null);
		}

		// Every outcome, including errors, resets the count to one.
		purchaseCount = 1;
		RefreshPurchase();

		// Waits for the gacha screen to close before reopening the activity zone and rebuilding
		// this panel from its record.
		while (BaseLobbyMode.instance.GachaUI.activeSelf)
		{
			yield return null;
		}
		purchaseThingsPage.ClickActivityZone(activityZoneID);
		RefreshContent();
		yield return null;
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	/// <summary>
	/// Sends a regular purchase by item type, id, count and currency name. The karma and trade
	/// shops each add a flag.
	/// </summary>
	IEnumerator BuyItem()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("itemType", (int)itemType);
		param.Add("itemID", itemID);
		param.Add("itemCount", purchaseCount);
		param.Add("currency", itemCurrency.ToString());

		if (shopType == "karma")
		{
			param.Add("buyKPItem", true);
		}
		else if (shopType == "trade")
		{
			param.Add("buyTradeItem", true);
		}

		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("BuyStuff", param, SRO);
		while (e.MoveNext())
		{
			yield return e.Current;
		}

		if (SRO.IsFailed)
		{
			if (SRO.IsDisconnect)
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("Net_Error"),
					delegate(GameObject go) {
						Application.LoadLevel(0);
					});
			}
			else
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), null);
			}
		}
		else if (SRO.Result.StartsWith("error_"))
		{
			string errorStr = SRO.Result;
			if (errorStr == "error_BuyingTooMuch")
			{
				if (itemType == ShopItemType.Unit)
				{
					if (ClientData.instance.UserData.GetUnitObjByID(itemID) == null)
					{
						errorStr = Caption.Get("error_unitBuyTooMuch");
					}
					else
					{
						errorStr = Caption.Get("error_LotteryMalfunctioned");
					}
				}
				else
				{
					errorStr = Caption.Get(errorStr);
				}
			}
			else
			{
				errorStr = Caption.Get(errorStr);
			}
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), errorStr, null);
		}
		else
		{
			BaseLobbyMode.instance.oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;

			List<UnitObject> oldUnitObj = ClientData.instance.UserData.units;

			// On success, the response body is parsed as user data and replaces the client's copy.
			// UpdateUserData runs after the success message opens.
			ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);

			string successResponse = string.Empty;
			string succesTitle = string.Empty;


			successResponse = string.Format(Caption.Get("KarmaBuySuccess"), Caption.Get((itemType == ShopItemType.Unit ? "unit" : itemType.ToString()) + "_" + itemID));
		

			succesTitle = Caption.Get("KarmaPurchaseItem");
			if (itemType == ShopItemType.Unit)
			{
				List<LotteryResponseData> inputUnits = new List<LotteryResponseData>();
				for (int i = 0; i < purchaseCount; i++)
				{
					LotteryResponseData lrd = new LotteryResponseData();
					lrd.id = itemID;
					lrd.type = (int)LotteryType.Unit;
					lrd.amount = 1;
					inputUnits.Add(lrd);
				}
				BaseLobbyMode.instance.gachaResultPage.Setup(inputUnits, oldUnitObj, BaseLobbyMode.instance.oldUnitLibrary, false, false);

                UnitShopQueue();

				CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieAllGifts(BaseLobbyMode.instance.limitCount, BaseLobbyMode.instance.unitQueue));
				while (true)
				{
					yield return new WaitForSeconds(0.1f);
					float progress = AssetManager.GetInstance().GetDLProgress();
					//when downloading
					if (progress > 0 && progress < 1 &&
						!BaseLobbyMode.instance.isWindowOpen())
					{
						BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
					}
					BaseLobbyMode.instance.SetWindowProgress(progress);
					BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
					if (AssetManager.GetInstance().DoneLoading())
					{
						break;
					}
				}
				if (BaseLobbyMode.instance.isWindowOpen())
				{
					BaseLobbyMode.instance.SetWindowProgress(1);
					BaseLobbyMode.instance.CloseWindowPage();
				}
				yield return new WaitForSeconds(0.5f);
				BaseLobbyMode.instance.CheckUnitQueue();


			}
			BaseLobbyMode.instance.OpenMsg(succesTitle, successResponse, null);
			e = BaseLobbyMode.instance.UpdateUserData(false);
			while (e.MoveNext())
			{
				yield return e.Current;
			}
		}

		purchaseCount = 1;
		RefreshPurchase();

		while (BaseLobbyMode.instance.GachaUI.activeSelf)
		{
			yield return null;
		}
		RefreshContent();
		yield return null;

        // After the rebuild, the parent's active target is refreshed when it carries a unit card.
        UnitsCard uc = Parent.ShopActiveTarget.GetComponent<UnitsCard>();
        if (uc != null)
        {
            uc.Refresh();
        }    
        BaseLobbyMode.instance.CloseConnectingPage();
	}

	//Queue 相關

	public void UnitShopQueue()
	{
		if (this.itemID < 0) return;//ID不合法，表示不是單抽
		// Both collections are replaced each call. One queue entry is added per copy, and
		// limitCount maps each id to its number of entries. For example, count 3 of id 40 gives
		// queue [40,40,40] and limitCount {40:3}.
		BaseLobbyMode.instance.limitCount = new Dictionary<int, int>();
		BaseLobbyMode.instance.unitQueue = new List<int>();
		for (int i = 0; i < purchaseCount; i++)
		{
			BaseLobbyMode.instance.unitQueue.Add(itemID);
            BaseLobbyMode.instance.InitWeaponFlag(itemType == ShopItemType.Weapon);
		}
		foreach (int uid in BaseLobbyMode.instance.unitQueue)
		{
			if (!BaseLobbyMode.instance.limitCount.ContainsKey(uid))
			{
				BaseLobbyMode.instance.limitCount.Add(uid, 1);
			}
			else
			{
				BaseLobbyMode.instance.limitCount[uid] = BaseLobbyMode.instance.limitCount[uid] + 1;
			}
		}
	}
	#region AmountControl
	/// <summary>
	/// Hold timing in seconds. startPress set to float.MaxValue means no button is pressed.
	/// </summary>
	private float startHoldRange = 0.35F;
	private float startPress = float.MaxValue;
	private float modifiedRate_One = 0.08f;
	private float modifiedRate_Ten = 0.14f;
	private float modifiedRate_Hund = 0.25f;
	private float modifiedRate_Thou = 0.25f;
	/// <summary>
	/// Starts a press that counts up with step +1 at the fastest interval. The first step comes
	/// from the button's own click. Update only repeats after startHoldRange, and stops once
	/// OnRelease is called.
	/// </summary>
	public void OnPressAmountUp()
	{
		startPress = Time.realtimeSinceStartup;
		modifiedTimes = 0;
		modifiedRange = 1;
		modifiedRate = modifiedRate_One;
	}

	/// <summary>
	/// Same as counting up, but with step -1.
	/// </summary>
	public void OnPressAmountDown()
	{
		startPress = Time.realtimeSinceStartup;
		modifiedTimes = 0;
		modifiedRange = -1;
		modifiedRate = modifiedRate_One;
	}

	/// <summary>
	/// Clears every piece of hold state, so Update stops stepping and the next tap steps by one.
	/// </summary>
	public void OnRelease()
	{
		startPress = float.MaxValue;
		onHold = false;
		modifiedTimes = 0;
		modifiedRange = 0;
	}
	#endregion
	#region WeaponControl
	/// <summary>
	/// Only unit cards switch. The current activeness of the status panel is passed to
	/// SwitchStatus.
	/// </summary>
	public void SwitchStatusDisplay()
	{
		if (ActivePrefab == null)
		{
			return;
		}
		ButtonSFX.ins.Switch();
		UnitsCard unitCard = ActivePrefab.GetComponent<UnitsCard>();
		if (unitCard != null)
		{
			unitCard.SwitchStatus(unitCard.StatusAbility.activeInHierarchy);
		}
	}
	#endregion

	/// <summary>
	/// Reruns the setup for whichever record is active, so owned counts, balances and prices are
	/// read again.
	/// </summary>
	public void RefreshContent()
	{
		if (shopItem != null && !bActivityShop)
		{
			SetupShopContent(shopItem);
        }
		else if (activityShopItem != null && bActivityShop)
		{
			SetupActivityShopContent(activityShopItem, activityZoneID);
		}
	}
	public void RefreshActivityContent()
	{
		
	}

	/// <summary>
	/// The sound plays before the type check. The filter installed on the select-list page depends
	/// on whether a skill or a weapon is shown, and then the page is opened.
	/// </summary>
	public void CheckEquippableUnits()
	{
		ButtonSFX.ins.Open();
		if (itemType != ShopItemType.Skill && itemType != ShopItemType.Weapon)
		{
			return;
		}
		UIFramePage FramePage = UIFrameManager.GetPageFromURL(equippablePageURL);
		SelectListPage page = FramePage != null ? FramePage.GetComponent<SelectListPage>() : null;
		if (page == null)
		{
			return;
		}
		if (itemType == ShopItemType.Skill)
		{
			page.FilteUnits = FilteUnits;
		}
		else
		{
			page.FilteUnits = FilteUnitsByWeapon;
		}
		UIFrameManager.GoURL(FramePage.URL);
	}
	/// <summary>
	/// A unit qualifies when its weapon types include the design type of the weapon shown.
	/// </summary>
	public bool FilteUnitsByWeapon(int unitid)
	{
		UnitDataObject unitData = ClientData.GetUnitData(unitid);
		if (unitData == null)
		{
			return false;
		}
		WeaponDesignData weaponDesignData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(itemID);
		return unitData.weapon_type.Contains(weaponDesignData.type);
	}
	/// <summary>
	/// A unit qualifies when it can equip the skill shown. Unknown unit ids never qualify.
	/// </summary>
	public bool FilteUnits(int unitid)
	{
		UnitDataObject unitData = ClientData.GetUnitData(unitid);
		if (unitData == null)
		{
			return false;
		}
		return unitData.CanEquipSkill(itemID);
	}
	public void CloseEquippablePage()
	{
		ButtonSFX.ins.Close();
		UIFrameManager.CloseURL(equippablePageURL);
	}
	/// <summary>
	/// Compared with "karma", "normal" and "trade" to choose the sale lookup and the purchase
	/// flags.
	/// </summary>
	internal string shopType = string.Empty;
	private string equippablePageURL = "/equippableunitspage/";

    /// <summary>
    /// Shared by every instance and captured once in Awake.
    /// </summary>
    private static UIAtlas defaultItemAtlas;
    private static UIAtlas defaultSkillAtlas;

    /// <summary>
    /// Places the holdings panel at its fixed rest position.
    /// </summary>
    void ResetOwnObj()
    {
        ItemOwnObj.transform.localPosition = new Vector3(6, -780.0f, 0);
    }

    /// <summary>
    /// Snaps the panel to its rest position, then tweens it over 0.3 s to its shown x position,
    /// keeping y.
    /// </summary>
    void OpenOwnObj()
    {
        ResetOwnObj();
        HOTween.To(ItemOwnObj.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(-313.4f, ItemOwnObj.transform.localPosition.y, 0)).Ease(EaseType.EaseInOutQuint));
    }   
}
