using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The client's data: the player's data from the server, the local login cache, and the master
/// data (static tables) loaded once the downloads are done.
/// </summary>
public class ClientData {
	private static ClientData _instance;

	public static ClientData instance {
		get {
			if (_instance == null) {
				_instance = new ClientData();
			}
			return _instance;
		}
	}

	/// <summary>
	/// What the server says of the client: the version it needs, where the files are, the store.
	/// </summary>
	public class ClientInfo {
		public string game_server_version { get; set; }
		public string fileurl { get; set; }
		public string googleplay { get; set; }
	}

	/// <summary>
	/// An event that changes a rule for a while, such as a multiplier in per mille.
	/// </summary>
	public class ActivityDataObject {
		public string type { get; set; }
		public int value { get; set; }
		/// <summary>
		/// The gacha offers (lottery ids) a "lotteryMul" sale covers.
		/// </summary>
		public List<int> lottery { get; set; }
	}

	/// <summary>
	/// A product of the store's billing inventory and its price.
	/// </summary>
	public class BillInventoryObject {
		public string id;
		public float price;
	}

	/// <summary>
	/// Switches from the master data: lobby buttons shown or hidden by their object's name.
	/// </summary>
	public class MasterDataSwitcher {
		public Dictionary<string, bool> homeButtonSwitch { get; set; }
	}

	/// <summary>
	/// One of the shop's goods: what it is, the currency it costs and the price; priceType 0 or 1
	/// prices it in the item or skill priceID instead (-1: in the currency).
	/// </summary>
	public class ShopItem {
		public int id { get; set; }
		public ShopItemType type { get; set; }
		public GameCurrency currency { get; set; }
		public int price { get; set; }
		public int priceType { get; set; }
		public int priceID { get; set; }
	}

	/// <summary>
	/// A zone of the event shop, open from beginTime to endTime, with its banner's address.
	/// </summary>
	public class ActivityStoreZone {
		public int id { get; set; }
		public string name { get; set; }
		public string url { get; set; }
		public string beginTime { get; set; }
		public string endTime { get; set; }
	}

	/// <summary>
	/// Goods of an event shop zone: shopID, what it is (shopType as ShopItemType; a pack shows the
	/// icon iconID with its name, info and rarity), num of id for price of currency ("gold", "gem",
	/// "karma", "respectPoint", or the "item" or "skill" currencyID), and how many are left to buy
	/// (limit, -1 for no limit).
	/// </summary>
	public class ActivityStoreContent {
		public int shopID { get; set; }
		public int shopType { get; set; }
		public int id { get; set; }
		public int iconID { get; set; }
		public string name { get; set; }
		public string info { get; set; }
		public int rare { get; set; }
		public int num { get; set; }
		public int price { get; set; }
		public string currency { get; set; }
		public int currencyID { get; set; }
		public int limit { get; set; }
	}

	public ClientInfo clientInfo;
	public string cacheBetaCode = string.Empty;
	public string TransferID = string.Empty;

	/// <summary>
	/// The player's data as the server last sent it; null before the login.
	/// </summary>
	public UserDataObject UserData;

	/// <summary>
	/// The login kept on this device ("userDataCache"): the player's id and public id.
	/// </summary>
	public LocalDataCacheObject LocalDataCache;

	public List<KnightsGuildBuilding> guildBuildings_ = new List<KnightsGuildBuilding>();
	public KnightsGuildObject knightsGuild_;

	/// <summary>
	/// The borrowed ally's data for the stage being played.
	/// </summary>
	public UserDataObject allyUserCache;

	/// <summary>
	/// Other players' data as the server last sent it: friends, raid members, and any by UID.
	/// </summary>
	public List<UserDataObject> friendUserDataCache = new List<UserDataObject>();
	public List<UserDataObject> raidUserDataCache = new List<UserDataObject>();
	public Dictionary<string, UserDataObject> userDataCache = new Dictionary<string, UserDataObject>();

	/// <summary>
	/// The player's friends' avatars, as the friends page last fetched them.
	/// </summary>
	public List<AvatarObject> friendAvatarCache = new List<AvatarObject>();

	/// <summary>
	/// The player's weapons and the requests that change them.
	/// </summary>
	public WeaponSystem weaponSystem = new WeaponSystem();

	/// <summary>
	/// The player's own avatar, as others see it.
	/// </summary>
	public AvatarObject AvatarData = new AvatarObject();

	/// <summary>
	/// Other players' avatars as FetchAvatar last got them; null before the first fetch.
	/// </summary>
	public List<AvatarObject> FetchAvatarCache;

	/// <summary>
	/// The events going on, from the lobby's news.
	/// </summary>
	public List<ActivityDataObject> activityData = new List<ActivityDataObject>();

	/// <summary>
	/// The lobby's news from the server: event banners, ticker texts and named web addresses.
	/// </summary>
	public ActivityInfo[] activityInfos = new ActivityInfo[0];
	public MarqueeInfo[] marqueeInfos = new MarqueeInfo[0];
	public Dictionary<string, string> webAnnoURLs = new Dictionary<string, string>();
	/// <summary>
	/// The shop's goods, the karma shop's, the event shop's zones and the goods of the zone opened
	/// last, as last fetched; null before the fetch or after a failed one.
	/// </summary>
	public ShopItem[] shopContent;
	public ShopItem[] kpShopContent;
	public ActivityStoreZone[] activityZone;
	public ActivityStoreContent[] activityContent;

	/// <summary>
	/// The gacha offers, as last fetched.
	/// </summary>
	public List<LotteryListObject> lotteryListObject;

	/// <summary>
	/// The store's products and prices, as UpdatingBillInventories last read them.
	/// </summary>
	public static List<BillInventoryObject> billInventories = new List<BillInventoryObject>();

	// ---- battle ----------------------------------------------------------------------------

	/// <summary>
	/// A unit class's sounds and the animation set its units use.
	/// </summary>
	public class ClassConfig {
		/// <summary>
		/// The sounds' paths; an empty one takes the common sound.
		/// </summary>
		public class SFX {
			public string Jump = string.Empty, fall = string.Empty, step = string.Empty, whoop = string.Empty;
			public string hit = string.Empty, block = string.Empty, critical = string.Empty;
		}

		public SFX sfx = new SFX();
		public string animation;
	}

	/// <summary>
	/// The stage saved on this device for going on with it ("RC_TacticsSave"); empty for none.
	/// </summary>
	public string saveString = string.Empty;
	public AnimSetting StaticAnimSetting = new AnimSetting();
	public GuildDungeonSystem guildDungeon = new GuildDungeonSystem();
	public KnightGuildArenaSystem kgArena = new KnightGuildArenaSystem();
	private static Dictionary<int, UnitDataObject> propData;

	// ---- master data -----------------------------------------------------------------------

	public Dictionary<string, string> StaticRuleConfig = new Dictionary<string, string>();
	public ClassObject[] StaticClassData = new ClassObject[0];
	public WeaponDesignTable weaponDesignTable;
	public WeaponCostDesignTable weaponCostDesignTable;
	public WeaponLvUpDesignTable weaponLvUpDesignTable;
	public ConstDesignTable constDesignTable;
	public GuildDungeonDesignTable guildDungeonDesignTable;
	public static ExtIconsMap extIconsMap;

	private static Dictionary<int, UnitDataObject> unitData = new Dictionary<int, UnitDataObject>();
	private static UnitDataObject[] unitDataList = new UnitDataObject[0];
	private static LevelInfoObject[] levelInfos = new LevelInfoObject[0];
	private static Dictionary<int, UnitPromotionObject> promotions = new Dictionary<int, UnitPromotionObject>();
	private static List<GuildBuilding> guildBuildingData = new List<GuildBuilding>();
	private static KnightsGuildSetting guildSetting;
	private static List<GuildAchievement> guildAchievements = new List<GuildAchievement>();
	private static List<KnightsGuildLevelUp> guildLevelUps = new List<KnightsGuildLevelUp>();
	private static MasterDataSwitcher masterDataSwitcher;
	private static List<ItemEffectInfo> itemEffects = new List<ItemEffectInfo>();
	private static List<GiftBoxContent> giftBoxes = new List<GiftBoxContent>();
	public const int ItemEffectAP = 1;
	public const int ItemEffectLimitBreak = 2;

	/// <summary>
	/// Loads the static tables, through AssetManager, after the downloads are done.
	/// </summary>
	public void SetupMasterData() {
		AssetManager assets = AssetManager.GetInstance();
		unitDataList = Parse<UnitDataObject[]>(assets.LoadTXT("StaticData/Unit.txt"));
		unitData = new Dictionary<int, UnitDataObject>();
		foreach (UnitDataObject u in unitDataList) {
			unitData[u.id] = u;
		}
		levelInfos = Parse<LevelInfoObject[]>(assets.LoadTXT("StaticData/LevelInfo.txt"));
		promotions = new Dictionary<int, UnitPromotionObject>();
		foreach (UnitPromotionObject p in Parse<UnitPromotionObject[]>(assets.LoadTXT("StaticData/UnitPromotion.txt"))) {
			promotions[p.id] = p;
		}
		StaticClassData = Parse<ClassObject[]>(assets.LoadTXT("StaticData/Class.txt"));
		guildBuildingData = Parse<List<GuildBuilding>>(assets.LoadTXT("StaticData/GuildBuilding.txt"));
		StaticRuleConfig = Parse<Dictionary<string, string>>(assets.LoadTXT("StaticData/RuleConfig.txt"));
		extIconsMap = Parse<ExtIconsMap>(assets.LoadTXT("StaticData/ExtIconsMap.txt"));
		weaponDesignTable = WeaponDesignTable.ParseDesignData(assets.LoadTXT("StaticData/Weapon_C.json"));
		weaponCostDesignTable = WeaponCostDesignTable.ParseDesignData(assets.LoadTXT("StaticData/WeaponCost.json"));
		weaponLvUpDesignTable = WeaponLvUpDesignTable.ParseDesignData(assets.LoadTXT("StaticData/WeaponLvUp.json"));
		constDesignTable = ConstDesignTable.ParseDesignData(assets.LoadTXT("StaticData/Const.json"));
		guildDungeonDesignTable = GuildDungeonDesignTable.ParseDesignData(assets.LoadTXT("StaticData/GuildDungeon.json"));
		guildSetting = Parse<KnightsGuildSetting>(assets.LoadTXT("StaticData/GuildSetting.txt"));
		guildAchievements = Parse<List<GuildAchievement>>(assets.LoadTXT("StaticData/GuildAchievement.txt"));
		guildLevelUps = Parse<List<KnightsGuildLevelUp>>(assets.LoadTXT("StaticData/GuildLevelUp.txt"));
		masterDataSwitcher = Parse<MasterDataSwitcher>(assets.LoadTXT("StaticData/MasterDataSwitcher.txt"));
		itemEffects = Parse<List<ItemEffectInfo>>(assets.LoadTXT("StaticData/ItemEffect.txt"));
		giftBoxes = Parse<List<GiftBoxContent>>(assets.LoadTXT("StaticData/GiftBox.txt"));
	}

	public static MasterDataSwitcher GetMasterData() {
		return masterDataSwitcher;
	}

	public static KnightsGuildSetting GetGuildSetting() {
		return guildSetting;
	}

	public static List<GuildAchievement> GetGuildAchievement() {
		return guildAchievements;
	}

	public static GuildAchievement GetGuildAchievement(int id) {
		return guildAchievements.Find(a => a.id == id);
	}

	/// <summary>
	/// The guild levels in rising order of their guild points.
	/// </summary>
	public static List<KnightsGuildLevelUp> GetGuildLevelUp() {
		return guildLevelUps;
	}

	/// <summary>
	/// An empty or missing table reads as null.
	/// </summary>
	private static T Parse<T>(string json) {
		if (string.IsNullOrEmpty(json)) {
			return default(T);
		}
		return JsonMapper.ToObject<T>(json);
	}

	public static UnitDataObject GetUnitData(int id) {
		UnitDataObject u;
		return unitData.TryGetValue(id, out u) ? u : null;
	}

	public static UnitDataObject[] GetUnitDataList() {
		return unitDataList;
	}

	/// <summary>
	/// Units the gacha can give: neither the player's main unit nor a monster.
	/// </summary>
	public static bool IsRecruitableUnitID(int id) {
		return id >= 2000 && !UnitDataObject.IsMonster(id);
	}

	/// <summary>
	/// The row of that level; levels past the table read the last row.
	/// </summary>
	public static LevelInfoObject GetLevelInfo(int level) {
		foreach (LevelInfoObject l in levelInfos) {
			if (l.Level == level) {
				return l;
			}
		}
		return levelInfos.Length > 0 ? levelInfos[levelInfos.Length - 1] : null;
	}

	public static UnitPromotionObject GetPromotionObject(int unitID) {
		UnitPromotionObject p;
		return promotions.TryGetValue(unitID, out p) ? p : null;
	}

	public static GuildBuilding GetGuildBuildingStaticData(Predicate<GuildBuilding> match) {
		return guildBuildingData.Find(match);
	}

	/// <summary>
	/// The building row of that id, or null.
	/// </summary>
	public static GuildBuilding GetGuildBuilding(int id) {
		return guildBuildingData.Find(b => b.id == id);
	}

	/// <summary>
	/// The row of that building at that level, or null.
	/// </summary>
	public static GuildBuilding GetGuildBuilding(int buildingID, int lv) {
		return guildBuildingData.Find(b => b.building_id == buildingID && b.lv == lv);
	}

	/// <summary>
	/// Fetches those players' avatars ("GetAvatars") into FetchAvatarCache, in place of any older
	/// ones of the same players.
	/// </summary>
	public IEnumerator FetchAvatar(List<string> UIDs, ServerResponseObject SRO) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UIDs", UIDs);
		IEnumerator e = ServerUtil.RESTCall("GetAvatars", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			Debug.LogWarning("GetAvatars failed!!! " + SRO.Result);
			yield break;
		}
		if (FetchAvatarCache == null) {
			FetchAvatarCache = new List<AvatarObject>();
		}
		foreach (AvatarObject ao in JsonMapper.ToObject<List<AvatarObject>>(SRO.Result)) {
			FetchAvatarCache.RemoveAll(a => a.UID == ao.UID);
			FetchAvatarCache.Add(ao);
		}
	}

	/// <summary>
	/// Fetches those players' data ("GetUserDataList") without the collections named in ignore
	/// (see UserDataObject.GetIgnoreCollectionNames), in place of any older data of the same
	/// players.
	/// </summary>
	public IEnumerator FetchUserData(List<string> UIDs, string[] ignore) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UIDs", UIDs);
		param.Add("ignore", ignore);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetUserDataList", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			Debug.LogWarning("GetUserDataList failed!!! " + SRO.Result);
			yield break;
		}
		foreach (UserDataObject u in JsonMapper.ToObject<List<UserDataObject>>(SRO.Result)) {
			userDataCache[u.UID] = u;
		}
	}

	/// <summary>
	/// Fetches the player's friends' data (for their cards: see ManageFriendsPage.friendIgnoreArr)
	/// and avatars into friendUserDataCache and friendAvatarCache.
	/// </summary>
	public IEnumerator FetchFriends() {
		List<string> UIDs = UserData.friends;
		IEnumerator e = FetchUserData(UIDs, ManageFriendsPage.friendIgnoreArr);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		e = FetchAvatar(UIDs, new ServerResponseObject());
		while (e.MoveNext()) {
			yield return e.Current;
		}
		friendUserDataCache = UIDs.ConvertAll(uid => GetUserDataWithUID(uid)).FindAll(u => u != null);
		friendAvatarCache = UIDs.ConvertAll(uid => GetAvatarWithUID(uid)).FindAll(a => a != null);
	}

	public AvatarObject GetAvatarWithUID(string UID) {
		return FetchAvatarCache != null ? FetchAvatarCache.Find(a => a.UID == UID) : null;
	}

	public ClassObject GetClassData(int classID) {
		return classID >= 0 && classID < StaticClassData.Length ? StaticClassData[classID] : null;
	}

	public ActivityDataObject GetActivityDataObject(Predicate<ActivityDataObject> match) {
		return activityData.Find(match);
	}

	public ShopItem GetShopContent(ShopItemType type, int id) {
		return shopContent != null ? Array.Find(shopContent, s => s.type == type && s.id == id) : null;
	}

	public ShopItem GetKPShopContent(ShopItemType type, int id) {
		return kpShopContent != null ? Array.Find(kpShopContent, s => s.type == type && s.id == id) : null;
	}

	/// <summary>
	/// The goods of the event shop zone opened last, by their shopID.
	/// </summary>
	public ActivityStoreContent GetShopTradeContent(ShopItemType type, int shopID) {
		return activityContent != null ? Array.Find(activityContent, s => s.shopType == (int)type && s.shopID == shopID) : null;
	}

	/// <summary>
	/// Reads the store's products and prices into billInventories.
	/// </summary>
	public static IEnumerator UpdatingBillInventories() {
		billInventories = new List<BillInventoryObject>();
		foreach (PurchasableItem p in Unibiller.AllPurchasableItems) {
			BillInventoryObject item = new BillInventoryObject();
			item.id = p.Id;
			item.price = (float)p.priceInLocalCurrency;
			billInventories.Add(item);
		}
		yield break;
	}

	/// <summary>
	/// A gift box of the gem shop, from StaticData/GiftBox.txt; null for an unknown id.
	/// </summary>
	public static GiftBoxContent GetGiftBoxContent(int id) {
		return giftBoxes.Find(g => g.id == id);
	}

	/// <summary>
	/// The player's unit of that id, or null.
	/// </summary>
	public UnitObject GetUnit(int unitID) {
		return UserData != null ? UserData.GetUnitObjByID(unitID) : null;
	}

	/// <summary>
	/// The ids of the player's units that pass filter (all for null), sorted by key: "Seniority" in
	/// the order owned, "ID" and "UnitElem" rising, any other key by the unit's value, highest first
	/// (ties in the order owned). The members of a team come first: the player's team for
	/// playerTeam, else the knight teams of mode.
	/// </summary>
	public List<int> SortUnit(string key, SelectListPage.Filter filter, bool playerTeam, EditKnightTeamPage.editMode mode) {
		List<UnitObject> owned = UserData.units;
		List<int> team = playerTeam ? UserData.GetTeamList(-1) : mode == EditKnightTeamPage.editMode.GVE ? UserData.GetKnightGVETeamAllList() : UserData.GetKnightGVGTeamAllList();
		Func<UnitObject, int> rank = u => -u.GetPropertyByStr(key);
		if (key == "Seniority") {
			rank = u => owned.IndexOf(u);
		}
		else if (key == "ID") {
			rank = u => u.id;
		}
		else if (key == "UnitElem") {
			rank = u => u.GetPropertyByStr(key);
		}
		List<UnitObject> picked = owned.FindAll(u => filter == null || filter(u.id));
		picked.Sort((a, b) => {
			int order = (team.Contains(a.id) ? 0 : 1).CompareTo(team.Contains(b.id) ? 0 : 1);
			if (order == 0) {
				order = rank(a).CompareTo(rank(b));
			}
			return order != 0 ? order : owned.IndexOf(a).CompareTo(owned.IndexOf(b));
		});
		return picked.ConvertAll(u => u.id);
	}

	/// <summary>
	/// The units among unitIDs whose rarity is in rares and element in elems; with noShowMaxLv
	/// not those at their highest level.
	/// </summary>
	public List<int> FilterUnits(List<int> unitIDs, List<int> rares, List<int> elems, bool noShowMaxLv) {
		return unitIDs.FindAll(id => {
			UnitDataObject data = GetUnitData(id);
			UnitObject unit = GetUnit(id);
			return data != null && rares.Contains(data.rare) && elems.Contains(data.element)
				&& !(noShowMaxLv && unit != null && unit.GetLv() >= unit.GetMaxLv());
		});
	}

	/// <summary>
	/// That player's data as last fetched (the player's own too, as a list fetched it), else the
	/// player's own data for the player's UID, or null.
	/// </summary>
	public UserDataObject GetUserDataWithUID(string uid) {
		UserDataObject u;
		if (uid != null && userDataCache.TryGetValue(uid, out u)) {
			return u;
		}
		return UserData != null && UserData.UID == uid ? UserData : null;
	}

	/// <summary>
	/// How much the player holds of a resource named as the server names it: "gold", "gem",
	/// "karma", or the id of an "item" or "skill".
	/// </summary>
	public int GetAnyNum(string type, int id) {
		if (UserData == null) {
			return 0;
		}
		switch (type) {
		case "gold": return UserData.gold;
		case "gem": return UserData.gem;
		case "karma": return UserData.karma;
		case "item": return GetItemNum(id);
		case "skill": return GetSkillNum(id);
		}
		return 0;
	}

	/// <summary>
	/// The name of a resource named as the server names it ("gold", "item" and its id...).
	/// </summary>
	public string GetAnyName(string type, int id) {
		switch (type) {
		case "gold": case "gem": case "karma": return Caption.Get(GetCaptionKeyByType(type));
		case "unit": return Caption.Get("unit_" + id);
		}
		return Caption.Get(GetCaptionKeyByType(type) + "_" + id);
	}

	/// <summary>
	/// Sets what the player holds of a resource (as GetAnyNum names it) to the server's total.
	/// </summary>
	public void SetAnyNum(string type, int id, int num) {
		switch (type) {
		case "gold": UserData.gold = num; break;
		case "gem": UserData.gem = num; break;
		case "karma": UserData.karma = num; break;
		case "item": SetStack(UserData.items, id, num); break;
		case "skill": SetStack(UserData.skills, id, num); break;
		}
	}

	private static void SetStack(List<ObjectContainer> stacks, int id, int num) {
		ObjectContainer stack = stacks.Find(o => o.id == id);
		if (stack == null) {
			stack = new ObjectContainer();
			stack.id = id;
			stacks.Add(stack);
		}
		stack.num = num;
	}

	/// <summary>
	/// The caption key of a resource type: "item" gives "Item" (an item's name is "Item_" and its id).
	/// </summary>
	public static string GetCaptionKeyByType(string type) {
		return string.IsNullOrEmpty(type) ? string.Empty : char.ToUpper(type[0]) + type.Substring(1);
	}

	/// <summary>
	/// How many of that item the player holds.
	/// </summary>
	public int GetItemNum(int itemID) {
		return UserData != null && UserData.items != null ? UserData.GetItemCount(itemID) : 0;
	}

	/// <summary>
	/// The player's own record of that skill (its level), or null.
	/// </summary>
	public SkillObject GetSkill(int skillID) {
		return UserData != null && UserData.skillObjs != null ? UserData.skillObjs.Find(s => s.id == skillID) : null;
	}

	/// <summary>
	/// The effect of using that item, from StaticData/ItemEffect.txt; null for an item without one.
	/// </summary>
	public static ItemEffectInfo GetItemEffectInfo(int itemID) {
		return itemEffects.Find(e => e.itemID == itemID);
	}

	/// <summary>
	/// An item whose use gives the player AP (effect type ItemEffectAP).
	/// </summary>
	public static bool IsAPRecoverItem(int itemID) {
		ItemEffectInfo effect = GetItemEffectInfo(itemID);
		return effect != null && effect.effectType != null && Array.IndexOf(effect.effectType, ItemEffectAP) >= 0;
	}

	/// <summary>
	/// An item used on a unit, whose limit it breaks (effect type ItemEffectLimitBreak).
	/// </summary>
	public static bool IsLimitBreakItem(int itemID) {
		ItemEffectInfo effect = GetItemEffectInfo(itemID);
		return effect != null && effect.effectType != null && Array.IndexOf(effect.effectType, ItemEffectLimitBreak) >= 0;
	}

	/// <summary>
	/// How many of that skill the player holds.
	/// </summary>
	public int GetSkillNum(int skillID) {
		return UserData != null && UserData.skills != null ? UserData.GetSkillCount(skillID) : 0;
	}

	/// <summary>
	/// The server's clock in Japan time (UTC+9), as this device estimates it.
	/// </summary>
	public static DateTime GetApproxServerTime(bool log = false) {
		DateTime now = DateTime.UtcNow.AddHours(9);
		if (log) {
			Debug.Log("Approx server time: " + now);
		}
		return now;
	}

	/// <summary>
	/// The server's note of the stage being played (its chests), sent with the player's data.
	/// </summary>
	public StageCache stageCache {
		get { return UserData != null ? UserData.stageCache : null; }
	}

	/// <summary>
	/// The class's config: the common sounds and the class's animation set ("Class" and its id);
	/// null for an unknown class.
	/// </summary>
	public ClassConfig BakeClassConfig(int classID) {
		if (GetClassData(classID) == null) {
			return null;
		}
		ClassConfig config = new ClassConfig();
		config.animation = "Class" + classID;
		return config;
	}

	/// <summary>
	/// A map prop's data (a unit that stands still and can be broken), from StaticData/Prop.txt.
	/// </summary>
	public static UnitDataObject GetPropData(int id) {
		if (propData == null) {
			propData = new Dictionary<int, UnitDataObject>();
			UnitDataObject[] props = Parse<UnitDataObject[]>(AssetManager.GetInstance().LoadTXT("StaticData/Prop.txt"));
			if (props != null) {
				foreach (UnitDataObject p in props) {
					p.isProp = true;
					propData[p.id] = p;
				}
			}
		}
		UnitDataObject prop;
		return propData.TryGetValue(id, out prop) ? prop : null;
	}

	/// <summary>
	/// Uses one of the player's stock of a skill; the count left, or -1 when none was held.
	/// </summary>
	public int ConsumeSkill(int skillID) {
		ObjectContainer stack = UserData != null && UserData.skills != null ? UserData.skills.Find(o => o.id == skillID) : null;
		if (stack == null || stack.num <= 0) {
			return -1;
		}
		stack.num--;
		return stack.num;
	}

	// A battle unit's combat values ("SS"): its physical attack and defence; its magic attack and
	// defence, heal and recovery, which mix its values by the battle's constants; its hit, dodge
	// and critical rates. The UnitObject is the lobby's unit, unused while a battle unit is given.

	public static int GetSSPAtk(UnitObject uo, Unit u) {
		return u.Attack;
	}

	public static int GetSS_PDef(UnitObject uo, Unit u) {
		return u.Deffence;
	}

	public static int GetSS_MagAtk(UnitObject uo, Unit u) {
		return (int)(u.MagicPower * BattleLogic.C_matk + u.Attack * BattleLogic.C_matkBonus);
	}

	public static int GetSS_MagDef(UnitObject uo, Unit u) {
		return (int)(u.Deffence * BattleLogic.C_mdef + u.MagicPower * BattleLogic.C_mdefBounus);
	}

	public static int GetSS_Heal(UnitObject uo, Unit u) {
		return (int)(u.MagicPower * BattleLogic.C_heal + u.Deffence * BattleLogic.C_healBounus);
	}

	public static int GetSS_Recover(UnitObject uo, Unit u) {
		return (int)((int)u.MaxHP * BattleLogic.C_recover + u.Deffence * BattleLogic.C_recDefBonus);
	}

	public static int GetSS_HitRate(UnitObject uo, Unit u) {
		return u.HitRate;
	}

	public static int GetSS_DodgeRate(UnitObject uo, Unit u) {
		return u.Dodge;
	}

	public static int GetSS_CriRate(UnitObject uo, Unit u) {
		return u.Critical;
	}
}
