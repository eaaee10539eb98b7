/*
 * Builds and runs the shop screen, choosing one of several shop kinds by the page URL: item,
 * skill, karma, activity trade zones, or, for any other URL, gem packs from the biller. OnOpen
 * reads a filter and a tutorial key and starts LaunchTutorial, which refreshes the matching server
 * data and then runs openList to rebuild the card grid. Every card goes into shopList so that
 * clearList can destroy the whole set later. Selecting a card highlights it and makes RightPage
 * show that entry's shop content. The trade shop works in two steps: zone cards built by
 * downloadPic, then content cards built by ClickActivityZone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class PurchaseThingsPage : UIFramePage
{
	public TabPage RootTabPage;
	public SwitchContentPage RightPage;
	/// <summary>
	/// The card currently highlighted. SetCard toggles its highlight, and OnClose resets it to
	/// null.
	/// </summary>
	public GameObject ActiveSelectCard = null;
	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public UILabel UnitCapLabel;
	public UILabel WeaponCapLabel;
	public WebViewFrame myCardWebView;
	/// <summary>
	/// Holds the previous unit cap. Update passes it to UpdateUnitCap every frame and stores the
	/// value that comes back.
	/// </summary>
	public int maxUnit;

	public GameObject CardPrefab;
	public GameObject ItemPrefab;
	public GameObject SkillPrefab;
	public GameObject GemCardPrefab;

	public GameObject WeaponPrefab;
	
	public GameObject PurchaseMainZoneCard;
	public GameObject PurchaseContent;
	public GameObject ActivityContent;
	public GameObject ActivityZone;
	public UILabel ActivityTip;
	public UIGrid ActivityGrid;

	public GameObject GiftBoxContentPage;
	public GameObject GiftBoxContentLabel;
	public UIGrid GiftBoxContentGrid;
	/// <summary>
	/// Labels created by ShowGiftBoxContent. They stay alive until CloseGiftBoxContent destroys
	/// them.
	/// </summary>
	private List<GameObject> GiftBoxContentObj = new List<GameObject>();

	/// <summary>
	/// The zone chosen in ClickActivityZone. In trade mode it is passed on to RightPage with each
	/// selected entry.
	/// </summary>
	private int ActivityZoneId;
	/// <summary>
	/// Starts at the enum's default value and changes only through SetSkillElem. The skill page
	/// shows only skills of this element.
	/// </summary>
	private Unit.Element skillElem;
	/// <summary>
	/// Every card built by GenCard, the gem loop, SetPhurchaseZone and SetPurchaseContentCard. It
	/// stays null until clearList or the first add creates it.
	/// </summary>
	private List<GameObject> shopList;
	/// <summary>
	/// Chooses which item type the karma page lists. Set from the OnOpen filter or by the tab
	/// handlers.
	/// </summary>
	private ShopItemType karmaCurrentTab = ShopItemType.Unit;
	/// <summary>
	/// Banner textures keyed by URL. They live as long as this page instance, so reopening the
	/// trade page downloads no image twice. Failed downloads are not stored and are tried again.
	/// </summary>
	private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

	/// <summary>
	/// The third OnOpen parameter, or empty. Its first '#'-separated token picks the starting tab.
	/// </summary>
	private string filterStr = string.Empty;
	private string cacheDir = string.Empty;
	private string cacheWWW = string.Empty;
	/// <summary>
	/// Taken from ClickActivityZone and handed to every content card. A null argument keeps the
	/// previous value.
	/// </summary>
	private TimePeriod ActivityTime;

	internal Dictionary<string, GameBillerRecord> data;
	/// <summary>
	/// Set true by LaunchTutorial once the optional biller refresh is done, whatever the shop kind.
	/// </summary>
	private bool isBuyGemPanelReady = false;
	/// <summary>
	/// Static, so it is shared by all instances of this page. openList resets it on every exit
	/// path.
	/// </summary>
	private static bool openListLock = false;

	static Dictionary<string, int> azi;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		maxUnit = BaseLobbyMode.UpdateUnitCap(UnitCapLabel, maxUnit);
		if (WeaponCapLabel != null)
		{
			// Shows weapon count over limit, for example "12/50".
			WeaponCapLabel.text = ClientData.instance.weaponSystem.GetWeaponCount() + "/" + ClientData.instance.weaponSystem.GetWeaponLimit();
		}
	}

	void Awake()
	{
		cacheDir = Application.persistentDataPath + "/" + "basebanner" + "/";
		cacheWWW = "file:///" + Application.persistentDataPath + "/" + "basebanner" + "/";
	}

	public override void OnOpen(params string[] param)
	{
		// Opens the right-hand pane under its own URL with "shop/" appended.
		if(RightPage!=null)
			UIFrameManager.GoURL(RightPage.URL+"shop/");

		string loadKey = string.Empty;
		string loadMsg = string.Empty;
		// param[1] is read without a check, so OnOpen expects at least two parameters.
		Debug.Log("shop "+param[1]);

		filterStr = param.Length>2?param[2]:string.Empty;
		// Example: "skill#12" gives "skill", which selects the skill tab. An empty filter splits
		// to a single empty token, so no tab changes.
		string filterKey = filterStr.Split('#')[0];
		if (!string.IsNullOrEmpty(filterKey))
		{
			SecondTabSwitcher tabSwitcher = gameObject.GetComponent<SecondTabSwitcher>();
			// Keys that do not match any case leave karmaCurrentTab at its earlier value.
			switch (filterKey.ToLower())
			{
				case "unit":
					karmaCurrentTab = ShopItemType.Unit;
					if(tabSwitcher!=null)
						tabSwitcher.selectTabA();
					break;
				case "skill":
					karmaCurrentTab = ShopItemType.Skill;
					if (tabSwitcher != null)
						tabSwitcher.selectTabB();
					break;
				case "item":
					karmaCurrentTab = ShopItemType.Item;
					if (tabSwitcher != null)
						tabSwitcher.selectTabC();
					break;
				default:break;
			}
		}

		// Maps the page URL to a tutorial event and file. Any other URL keeps empty strings, so
		// LaunchTutorial triggers no tutorial.
		if(URL.Equals("/karmapurchasepage/"))
		{
			loadKey = "OpenKarma";
			loadMsg = "Tut/KP";
		}
		else if(URL.Equals("/purchaseitempage/"))
		{
			loadKey = "OpenShop_Item";
			loadMsg = "Tut/Shop_Item";
		}
		else if(URL.Equals("/purchaseskillpage/"))
		{
			loadKey = "OpenShop_Skill";
			loadMsg = "Tut/Shop_Skill";
		}
		else if(URL.Equals("/purchasegempage/"))
		{
			loadKey = "OpenBuyGems";
			loadMsg = "Tut/Gem";
		}
		else if(URL.Equals("/purchasetradeitempage/"))
		{
			loadKey = "OpenShop_Prize";
			loadMsg = "Tut/Prize";
		}
		
		StopCoroutine("LaunchTutorial");
		StartCoroutine(LaunchTutorial(loadKey,loadMsg));
		// The base open runs after the loading coroutine has started.
		base.OnOpen(param);
	}

	public override void OnClose()
	{
		// Shows the root tabs again and hides the pane and the web view this page used.
		RootTabPage.showTab = true;
		if(RightPage!=null)
			UIFrameManager.CloseURL( RightPage.URL );
		if (myCardWebView != null && myCardWebView.gameObject.activeSelf)
		{
			myCardWebView.SetVisibility(false, true);	
		}

		// Clears the old card's highlight before the reference is dropped; after nulling, SetCard
		// would return early.
		SetCard(false);
		ActiveSelectCard = null;
		base.OnClose();
	}

	/// <summary>
	/// Runs each nested routine by stepping MoveNext by hand and yielding its Current, so the data
	/// fetch, the list build and the close happen in order inside this one coroutine. The
	/// connecting page stays open the whole time, and every early exit closes it after GoHomePage.
	/// </summary>
	IEnumerator LaunchTutorial(string theKey, string theFile)
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		if(!string.IsNullOrEmpty(theKey))
			BaseLobbyMode.instance.TriggerTutorialEvent(theKey, theFile, BaseLobbyMode.instance.UICamera.transform);

		// Initialize biller
		if(theKey.Equals("OpenBuyGems"))
		{
			// Only the gem page refreshes the biller before the list is built.
			IEnumerator routine = GameBiller.Refresh();
			while(routine.MoveNext())
				yield return routine.Current;
		}
		isBuyGemPanelReady = true;
		
		//因為卡片內包含商品內容，如果是一般道具或技能店，需要再取得ShopContent
		if(URL.Equals("/purchaseitempage/") || URL.Equals("/purchaseskillpage/"))
		{
			IEnumerator routine = BaseLobbyMode.instance.UpdateShopContent(false);
			while(routine.MoveNext())
				yield return routine.Current;
			// Null content after the fetch means the data could not be loaded, so the player is
			// sent home instead of seeing an empty shop.
			if(ClientData.instance.shopContent == null)
			{
				BaseLobbyMode.instance.GoHomePage();
				BaseLobbyMode.instance.CloseConnectingPage();
				yield break;
			}
		}
		else if(URL.Equals("/karmapurchasepage/"))
		{
			IEnumerator routine = BaseLobbyMode.instance.UpdateKPShopContent(false);
			while(routine.MoveNext())
				yield return routine.Current;
			if(ClientData.instance.kpShopContent == null)
			{
				BaseLobbyMode.instance.GoHomePage();
				BaseLobbyMode.instance.CloseConnectingPage();
				yield break;
			}
		}
		else if(URL.Equals("/purchasetradeitempage/"))
		{
			IEnumerator routine = BaseLobbyMode.instance.GetActivityShopList(false);
			while(routine.MoveNext())
				yield return routine.Current;
			if(ClientData.instance.activityZone == null)
			{
				BaseLobbyMode.instance.GoHomePage();
				BaseLobbyMode.instance.CloseConnectingPage();
				yield break;
			}
		}

		// Passes false because the connecting page is already open and is closed below.
		IEnumerator listRoutine = openList(false);
		while(listRoutine.MoveNext())
			yield return listRoutine.Current;
		// Waits one frame after the list is built before closing the connecting page.
		yield return null;
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Removes the highlight from the old card, then highlights the new one. SetCard(true) also
	/// loads its shop content into RightPage. Nothing happens without RightPage.
	/// </summary>
	public void SelectCard(GameObject target)
	{
		if(RightPage==null)
			return;

		ButtonSFX.ins.Ok();

		SetCard(false);
		ActiveSelectCard = target;
		SetCard(true);
		RightPage.SetDisplayObject(target);
	}

	public void SetSkillElem(GameObject tab)
	{
		// Tab names look like "Elem_3": the prefix is cut off and "3" becomes element 3. A suffix
		// that is not a number makes int.Parse throw.
		string atype = tab.name.Substring("Elem_".Length);
		int itype = int.Parse(atype);
		skillElem = (Unit.Element)itype;
		OpenList();
	}
	
	public void selectTabUnit()
	{
		if (RightPage == null)
			return;

		// Each tab handler sets the type, closes the pane's current entry and rebuilds the list.
		karmaCurrentTab = ShopItemType.Unit;
		RightPage.CloseDisplayObject();
		OpenList();
	}
	
	public void selectTabSKill()
	{
		if (RightPage == null)
			return;

		karmaCurrentTab = ShopItemType.Skill;
		RightPage.CloseDisplayObject();
		OpenList();
	}
	
	public void selectTabItem()
	{
		if (RightPage == null)
			return;

		karmaCurrentTab = ShopItemType.Item;
		RightPage.CloseDisplayObject();
		OpenList();
	}

	/// <summary>
	/// The item and skill pages share the "normal" content source. Any other URL, such as the gem
	/// page, gives an empty string, and SetupShopContent then does nothing.
	/// </summary>
	public string GetShopType()
	{
		if(URL.Equals("/purchaseitempage/"))
			return "normal";
		else if(URL.Equals("/purchaseskillpage/"))
			return "normal";
		else if(URL.Equals("/karmapurchasepage/"))
			return "karma";
		else if(URL.Equals("/purchasetradeitempage/"))
			return "trade";
		return string.Empty;
	}

	/// <summary>
	/// Checks the card components in a fixed order and acts on the first one found. Both
	/// highlighting and unhighlighting go through here, but content is loaded only when opening.
	/// For a PurchaseItemCard the lookup uses storeID with the card's own sType, and an sType
	/// outside the listed cases only toggles the highlight.
	/// </summary>
	public void SetCard(bool open)
	{
		if(ActiveSelectCard == null)
			return;
		
		StuffsCard selectedCard = ActiveSelectCard.GetComponent<StuffsCard>();
		UnitsCard selectedhead = ActiveSelectCard.GetComponent<UnitsCard>();
		ItemCard selectedItemCard = ActiveSelectCard.GetComponent<ItemCard>();
		WeaponsCard selectedWeaponCard = ActiveSelectCard.GetComponent<WeaponsCard>();
		PurchaseItemCard purchaseItemCard = ActiveSelectCard.GetComponent<PurchaseItemCard> ();
		
		if (selectedCard != null)
		{
			selectedCard.SelectCard(open);
			if(open) SetupShopContent(GetShopType(), ShopItemType.Skill, selectedCard.skillID);
		}
		else if (selectedhead != null)
		{
			selectedhead.SelectCard(open);
			if(open) SetupShopContent(GetShopType(), ShopItemType.Unit, selectedhead.unitID);
		}
		else if (selectedItemCard != null)
		{
			selectedItemCard.SelectCard(open);
			if(open) SetupShopContent(GetShopType(), ShopItemType.Item, selectedItemCard.itemID);
		}
		else if(selectedWeaponCard != null)
		{
			selectedWeaponCard.SelectCard(open, false);
			if(open) SetupShopContent(GetShopType(), ShopItemType.Weapon, selectedWeaponCard.weaponID);
		}
		else if(purchaseItemCard != null)
		{
			purchaseItemCard.SelectCard(open);
			if(purchaseItemCard.sType == ShopItemType.Skill) 
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Skill, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Unit) 
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Unit, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Item)
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Item, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Weapon)
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Weapon, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Pack)
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Pack, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Gold)
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Gold, purchaseItemCard.storeID);
			}
			else if(purchaseItemCard.sType == ShopItemType.Gem)
			{
				if(open)
					SetupShopContent(GetShopType(), ShopItemType.Gem, purchaseItemCard.storeID);
			}
		}		
	}

	public void SetupShopContent(string shopType, ShopItemType type, int id)
	{
		if(RightPage==null)
			return;

		// Karma and normal shops fill the pane through one call. The trade shop uses a separate
		// call that also needs the chosen zone ID.
		if(shopType=="karma")
			RightPage.SetupShopContent(ClientData.instance.GetKPShopContent(type, id), shopType);
		else if(shopType=="normal")
			RightPage.SetupShopContent(ClientData.instance.GetShopContent(type, id), shopType);
		else if(shopType=="trade")
			RightPage.SetupActivityShopContent(ClientData.instance.GetShopTradeContent(type, id), shopType , ActivityZoneId);
	}




	public void OpenList()
	{
		StartCoroutine(openList(true));
	}

	/// <summary>
	/// If another run holds the lock, this call returns at once without building anything. The lock
	/// is released on every exit, including the null-content exits in each branch.
	/// </summary>
	public IEnumerator openList(bool needConntectPage)
	{
		if(openListLock) yield break;
		openListLock = true;

		Debug.Log("openlist start");

		if(needConntectPage)
			BaseLobbyMode.instance.OpenConnectingPage();
		if(TheScroll != null)
			TheScroll.ResetPosition();
		// Destroys the previous cards first, so each branch starts from an empty shopList.
		clearList();
		// The karma loop yields a frame after indices 0, 4, 8 and so on. The index counts every
		// entry, filtered ones included, so a yield happens only when that exact entry produced a
		// card.
		int takeABreakPeriod = 4;
		ClientData.ShopItem[] targetList = null;
		if ( URL.Equals("/purchaseitempage/"))
		{
			if(ClientData.instance.shopContent == null)
			{
				if(needConntectPage)
					BaseLobbyMode.instance.CloseConnectingPage();
				openListLock = false;
				yield break;
			}

			// Keeps only Item entries for which BackpackPage.FilterID returns false.
			targetList = ClientData.instance.shopContent;
			for (int i = 0; i < targetList.Length; ++i)
			{
				ClientData.ShopItem sitem = targetList[i];

				//filter
				if(sitem.type != ShopItemType.Item || BackpackPage.FilterID(filterStr, sitem.id)) 
					continue;

				GenCard(sitem);
			}
		}
		else if ( URL.Equals("/purchaseskillpage/"))
		{
			if(ClientData.instance.shopContent == null)
			{
				if(needConntectPage)
					BaseLobbyMode.instance.CloseConnectingPage();
				openListLock = false;
				yield break;
			}

			targetList = ClientData.instance.shopContent;
			for (int i = 0; i < targetList.Length; ++i)
			{
				ClientData.ShopItem sitem = targetList[i];

				//filter
				if(sitem.type != ShopItemType.Skill || BackpackPage.FilterID(filterStr, sitem.id)) 
					continue;

				Skill sk = Skill.GetSkill(sitem.id);
				// A skill whose lookup returns null is kept whatever its element.
				if(sk != null) if(sk.Element != (int)skillElem) continue;

				GenCard(sitem);
			}
		}
		else if(URL.Equals("/karmapurchasepage/"))
		{
			if(ClientData.instance.kpShopContent == null)
			{
				if(needConntectPage)
					BaseLobbyMode.instance.CloseConnectingPage();
				openListLock = false;
				yield break;
			}

			targetList = ClientData.instance.kpShopContent;
			for (int i = 0; i < targetList.Length; ++i)
			{
				ClientData.ShopItem sitem = targetList[i];

				//filter
				if(FilterIDType(filterStr, sitem)) 
					continue;

				if(sitem.type != karmaCurrentTab) 
					continue;

				GenCard(sitem);
				if(i % takeABreakPeriod == 0) 
					yield return null;
			}
		}
		else if ( URL.Equals("/purchasetradeitempage/"))
		{
			if(ClientData.instance.activityZone == null)
			{
				if(needConntectPage)
					BaseLobbyMode.instance.CloseConnectingPage();
				openListLock = false;
				yield break;
			}
			
			// Shows the zone area and hides the content area. Zone cards are added later by
			// downloadPic, after its images load.
			ActivityZone.SetActive(true);
			ActivityContent.SetActive(false);

			ClientData.ActivityStoreZone[] activityStoreZoneList = ClientData.instance.activityZone;

			if(activityStoreZoneList.Length == 0)
			{
				ActivityTip.text = Caption.Get("activityShopNoData");
			}
			else
			{
				ActivityTip.text = Caption.Get("activityShopTip");
				StopCoroutine("downloadPic");
				StartCoroutine(downloadPic());
			}
		}
		else
		{
			// Fallback for all other URLs: gem packs come from the biller data instead of a server
			// list, and the web view is hidden.
			myCardWebView.gameObject.SetActive(false);
			myCardWebView.SetVisibility(false, true);
			data = GameBiller.GetData();
			if(data == null)
			{
				Debug.Log("No data");
			}
			else
			{
				IEnumerator routine = GameBiller.GetBuyCount();
				while(routine.MoveNext())
					yield return routine.Current;

				// Finds the lowest money value among all records, for example 30 out of 30, 150
				// and 300. Every gem card receives it.
				float unitPrice = System.Single.MaxValue;
				foreach ( KeyValuePair<string, GameBillerRecord> bgcs in data )
				{
					if(bgcs.Value.money <= unitPrice)
					{
						unitPrice = bgcs.Value.money;
					}
				}
			
				foreach( KeyValuePair<string, GameBillerRecord> bgcs in data )
				{
					//filter
					if(FilterIDByStr(filterStr, bgcs.Key)) continue;

					GameObject go = (GameObject)Instantiate((Object)GemCardPrefab);
					TheGrid.AddChild(go.transform);
					MiscUtilities.ResetLocalTransformation(go.transform);
					PurchaseGemCard gemCard = go.GetComponent<PurchaseGemCard>();
					gemCard.Setup(this, bgcs.Value, bgcs.Key, unitPrice);
					go.SetActive(true);
					
					if(shopList == null)
						shopList = new List<GameObject>();
					shopList.Add(go);
				}
			}
		}

		if(shopList == null)
		{
			if(needConntectPage)
				BaseLobbyMode.instance.CloseConnectingPage();
			openListLock = false;
			yield break;
		}

		// Turning each card off and on again reruns its OnDisable and OnEnable handlers.
		foreach ( GameObject go in shopList )
		{ 
			go.SetActive(false);
			go.SetActive(true);
		}

		// Asks the grid to lay out on its next update. The frame yielded below lets that happen
		// before the first child is read.
		TheGrid.repositionNow = true;
		if(TheScroll != null)
			TheScroll.ResetPosition();

		yield return null;

		if (RightPage != null)
		{
			// Selects the first card in grid order. The null check covers a grid with no children.
			Transform tf = TheGrid.GetChild(0);
			if (tf != null)
			{
				GameObject go = tf.gameObject;
				SelectCard(go);
			}
		}

		Debug.Log("openlist stop");

		if(needConntectPage)
			BaseLobbyMode.instance.CloseConnectingPage();
		openListLock = false;
	}

	/// <summary>
	/// Creates the list on the first call, so callers can count on shopList not being null
	/// afterwards.
	/// </summary>
	public void clearList()
	{
		if (shopList == null)
		{
			shopList = new List<GameObject>();
		}

		foreach(GameObject go in shopList)
		{
			// Deactivating first hides the card at once, because Destroy takes effect only at the
			// end of the frame.
			go.SetActive(false);
			Destroy(go);
		}
		shopList.Clear();
	}

	/// <summary>
	/// Picks a prefab by item type. Pack, Gold and Gem entries return without a card. A prefab that
	/// has none of the expected card components is destroyed and not added.
	/// </summary>
	public void GenCard(ClientData.ShopItem sitem)
	{
		GameObject go;
		if(sitem.type == ShopItemType.Skill)
		{
			go = (GameObject)Instantiate((Object)SkillPrefab);
		}
		else if(sitem.type == ShopItemType.Item)
		{
			go = (GameObject)Instantiate((Object)ItemPrefab);
		}
		else if(sitem.type == ShopItemType.Unit) 
		{
			go = (GameObject)Instantiate((Object)CardPrefab);
		}
		else if(sitem.type == ShopItemType.Weapon)
		{
			go = (GameObject)Instantiate((Object)WeaponPrefab);
		}
		else
		{
			return;
		}

		go.SetActive(true);
		StuffsCard skillCard = go.GetComponent<StuffsCard>();
		ItemCard itemCard = go.GetComponent<ItemCard>();
		UnitsCard unitCard = go.GetComponent<UnitsCard>();
		WeaponsCard weaponCard = go.GetComponent<WeaponsCard>();

		if(skillCard != null)
		{ skillCard.Setup(sitem.id, StuffCardType.OnlyIcon, true); }
		else if(itemCard != null)
		{ itemCard.Setup(sitem.id, StuffCardType.OnlyIcon); }
		else if(unitCard != null) 
		{ 
			// The unit card gets this page as its parent before Setup runs.
			unitCard.parent = this;
			unitCard.Setup(sitem.id, UnitCardType.onlyhead, true); 
		}
		else if(weaponCard != null) 
		{  weaponCard.SetUpById(sitem.id, WeaponCardType.store); }
		else
		{ 
			Debug.LogWarning("Component invalid."); 
			Destroy(go);
			return;
		}

		TheGrid.AddChild(go.transform);
		MiscUtilities.ResetLocalTransformation(go.transform);

		if(shopList == null)
			shopList = new List<GameObject>();
		shopList.Add(go);
	}

	/// <summary>
	/// Loads each zone banner, from the disk cache if a file named by the URL's hash code exists,
	/// otherwise from the URL. New downloads are written to the cache. Zone cards are built only
	/// after all loads have been tried.
	/// </summary>
	private IEnumerator downloadPic()
	{
		bool needSave = true;
		string cacheWWW = "file:///" +  Application.persistentDataPath + "/" + "basebanner" + "/";
		foreach(ClientData.ActivityStoreZone sitem in ClientData.instance.activityZone)
		{
			Texture2D tex;

			if(!images.TryGetValue(sitem.url, out tex))
			{
				WWW downloader;
				if (File.Exists(cacheDir + sitem.url.GetHashCode().ToString()))
				{
					downloader = new WWW(cacheWWW + sitem.url.GetHashCode().ToString());
					// A file read from the cache is not written back.
					needSave = false;
				}
				else
				{
					downloader = new WWW(sitem.url);
					needSave = true;
				}
				// Yielding the WWW object waits until the request finishes.
				yield return downloader;
				
				if (downloader.error == null)
				{
					tex = downloader.texture;
					// A URL that appears twice is added only once: the second pass finds it
					// already in images and skips the download.
					images.Add(sitem.url, tex);
					// keep downloaded image on SD card
					if(needSave == true)
					{
						// Writes the raw downloaded bytes to the cache file named by the hash.
						BinaryWriter saver = new BinaryWriter(File.OpenWrite(cacheDir + sitem.url.GetHashCode().ToString()));
						saver.Write(downloader.bytes);
						saver.Flush();
						saver.Close();
					}
				}
				else
				{
					Debug.LogWarning("Download store Img Failed! URL = " + sitem.url);
				}
			}
		}
		
		foreach( ClientData.ActivityStoreZone sitem in ClientData.instance.activityZone)
		{
			// A zone whose image failed still gets a card, just without a texture.
			SetPhurchaseZone(sitem);
		}

		// Clears the tip text once the zone cards exist.
		ActivityTip.text = string.Empty;
		ActivityGrid.Reposition();
	}

	public void SetPhurchaseZone(ClientData.ActivityStoreZone item)
	{
		GameObject go = GameObject.Instantiate(PurchaseMainZoneCard) as GameObject;
		go.SetActive(true);
		PurchaseZoneCard pcard = go.GetComponent<PurchaseZoneCard>();
		// Gives the zone card this page, so a click comes back to ClickActivityZone.
		pcard.TargetPage = GetComponent<PurchaseThingsPage>();
		Texture2D tex;
		if(images.TryGetValue(item.url, out tex))
		{
			pcard.mapTextureSource = tex;
		}
		pcard.Set(item);
		ActivityGrid.AddChild(go.transform);
		MiscUtilities.ResetLocalTransformation(go.transform);
		
		if(shopList == null)
			shopList = new List<GameObject>();
		shopList.Add(go);
	}

	/// <summary>
	/// Switches from the zone view to the content view. clearList also destroys the zone cards,
	/// because they are part of shopList.
	/// </summary>
	public void ClickActivityZone(int PurchaseZoneID, TimePeriod time = null)
	{
		ActivityZoneId = PurchaseZoneID;
		ActivityZone.SetActive(false);
		ActivityContent.SetActive(true);

		if(time != null)
		{
			ActivityTime = time;
		}

		clearList ();
		StopCoroutine ("SetPurchaseContent");
		StartCoroutine (SetPurchaseContent(PurchaseZoneID));
	}
	
	/// <summary>
	/// Fetches the zone's content and builds content cards in two passes: entries with a nonzero
	/// limit come first, then those with no limit. For limits [0,5,0,2] the card order is 5, 2, 0,
	/// 0. It then selects the first card.
	/// </summary>
	IEnumerator SetPurchaseContent(int PurchaseZoneID)
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		IEnumerator routine = BaseLobbyMode.instance.GetActivityShopContent(PurchaseZoneID, false);
		while(routine.MoveNext())
			yield return routine.Current;
		if(ClientData.instance.activityContent == null)
		{
			BaseLobbyMode.instance.GoHomePage();
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}

		ClientData.ActivityStoreContent[] targetList = ClientData.instance.activityContent;
		for(int i = 0; i < targetList.Length; i++)
		{
			ClientData.ActivityStoreContent sitem = targetList[i];
			if(sitem.limit  != 0)
			{
				SetPurchaseContentCard(sitem);
			}
		}
		
		for(int i = 0; i < targetList.Length; i++)
		{
			ClientData.ActivityStoreContent sitem = targetList[i];
			if(sitem.limit  == 0)
			{
				SetPurchaseContentCard(sitem);
			}
		}

		TheGrid.Reposition();

		if(RightPage != null)
		{
			Transform tf = TheGrid.GetChild(0);
			// Shows the pane again. BackToActivityZone is what hides it.
			RightPage.gameObject.SetActive(true);
			if (tf != null)
			{
				GameObject go = tf.gameObject;
				SelectCard(go);
			}
		}

		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	public void SetPurchaseContentCard(ClientData.ActivityStoreContent sitem)
	{
		GameObject go = GameObject.Instantiate(PurchaseContent) as GameObject;
		go.SetActive(true);
		PurchaseItemCard card = go.GetComponent<PurchaseItemCard>();
		card.Setup(sitem, ActivityTime);
		TheGrid.AddChild(go.transform);
		MiscUtilities.ResetLocalTransformation(go.transform);
		
		if(shopList == null)
			shopList = new List<GameObject>();
		shopList.Add(go);
	}
	
	public void PurchaseGem( string pID )
	{
		// Returns without doing anything for an empty product ID or when no client info has been
		// loaded.
		if(string.IsNullOrEmpty(pID)) return;
		if(ClientData.instance.clientInfo == null)
		{
			Debug.LogWarning(" ClientData.instance.clientInfo is null!!!");
			return;
		}
		StopCoroutine("PurchasingGem");
		StartCoroutine(PurchasingGem(pID));
	}

	/// <summary>
	/// Checks the purchase with the biller, buys only if the check passes, then refreshes the
	/// biller and rebuilds the list whatever the outcome. The rebuild does nothing if openList is
	/// already running.
	/// </summary>
	IEnumerator PurchasingGem(string pID)
	{
		BaseLobbyMode.instance.OpenConnectingPage();

		PrePurchaseCheck p = new PrePurchaseCheck();

		IEnumerator routine = GameBiller.PrePurchase(p,pID);
		while(routine.MoveNext())
			yield return routine.Current;

		if(!p.ok)
		{
			BaseLobbyMode.instance.OpenMsg("Tip", Caption.Get("CantPurchaseThisItem"), null);
		}
		else
		{
			// IAP
			routine = GameBiller.PurchaseForUIPage(pID);
			while(routine.MoveNext())
				yield return routine.Current;
		}
		routine = GameBiller.Refresh();
		while(routine.MoveNext())
			yield return routine.Current;
		data = GameBiller.GetData();
		routine = openList(false);
		while(routine.MoveNext())
			yield return routine.Current;

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Returns true to skip an ID. "gem_100" is kept, while "coin_1" is skipped because it contains
	/// neither "gem" nor "giftbox". The match is case-sensitive, and the content argument is not
	/// consulted.
	/// </summary>
	public static bool FilterIDByStr(string content, string iID)
	{
		if(!iID.Contains("gem") && !iID.Contains("giftbox"))
		{
			return true; //不匹配搜尋內容
		}

		return false;
	}

	/// <summary>
	/// Returns true to skip an entry. Slashes are removed and the first '#' token is compared with
	/// the lowercased type name. If they match, BackpackPage.FilterID decides using the original
	/// content. If they differ, including with an empty filter, the result is false and the entry
	/// is kept.
	/// </summary>
	public static bool FilterIDType(string content, ClientData.ShopItem sitem)
	{
		//以字串和類型進行搜尋
		string[] cs = content.Replace("/",string.Empty).Split('#');
		bool result = true;

		if(cs!=null && cs.Length>0)
		{
			string type = sitem.type.ToString().ToLower();
			if(type.Equals(cs[0]))
			{
				result = BackpackPage.FilterID(content, sitem.id);
			}
			else
			{
				result = false;
			}
		}
		else
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// Reruns the trade-page loading, which fetches the zones again and rebuilds the zone cards,
	/// and hides the pane.
	/// </summary>
	public void BackToActivityZone()
	{
		StopCoroutine("LaunchTutorial");
		StartCoroutine(LaunchTutorial("OpenShop_Prize","Tut/Prize"));

		if (RightPage != null)
		{
			RightPage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Adds one label per value entry of each gift box, showing a name and the amount. Each label
	/// must have a "State Label" child. A second call without CloseGiftBoxContent adds more labels
	/// to the existing ones.
	/// </summary>
	public void ShowGiftBoxContent(List<int> GiftBoxIDs)
	{
		GiftBoxContentPage.SetActive(true);
		for (int i = 0; i < GiftBoxIDs.Count; i++)
		{
			GiftBoxContent content = ClientData.GetGiftBoxContent(GiftBoxIDs[i]);
			for (int j = 0; j < content.value.Length; j++)
			{
				GameObject label = GameObject.Instantiate(GiftBoxContentLabel) as GameObject;
				UILabel GiftBoxContentName = label.GetComponent<UILabel>();
				UILabel value = label.transform.Find("State Label").GetComponent<UILabel>();

				if (content.value[j].type == "gem")
				{
					GiftBoxContentName.text = Caption.Get("freegem");
				}
				else if(content.value[j].type == "weapon")
				{
					// set designName+weaponName
					int weaponDesignID = ClientData.instance.weaponDesignTable.GetDesignDataOneSkill(content.value[j].id);
					string skillName = string.Empty;
					if(weaponDesignID != -1)
					{
						skillName = ClientData.instance.GetAnyName("skill", weaponDesignID);
						GiftBoxContentName.text = string.Format(Caption.Get("Of"), skillName) + ClientData.instance.GetAnyName(content.value[j].type, content.value[j].id);
					}
					else
					{
						GiftBoxContentName.text = ClientData.instance.GetAnyName(content.value[j].type, content.value[j].id);
					}

				}
				else					
				{
					GiftBoxContentName.text = ClientData.instance.GetAnyName(content.value[j].type, content.value[j].id);
				}
				value.text = content.value[j].amount.ToString();
				GiftBoxContentGrid.AddChild(label.transform);
				label.SetActive(true);
				MiscUtilities.ResetLocalTransformation(label.transform);
				// Sets the scale after the transform reset, which would otherwise undo it.
				label.transform.localScale = new Vector3(2f, 2f, 1f);
				GiftBoxContentObj.Add(label);
			}
		}
		GiftBoxContentGrid.Reposition();
	}

	/// <summary>
	/// Hides the gift box panel and destroys every label ShowGiftBoxContent made, so the next call
	/// starts empty.
	/// </summary>
	public void CloseGiftBoxContent()
	{
		GiftBoxContentPage.SetActive(false);
		foreach (GameObject go in GiftBoxContentObj)
		{
			go.SetActive(false);
			Destroy(go);
		}
		GiftBoxContentObj.Clear();
	}
}
