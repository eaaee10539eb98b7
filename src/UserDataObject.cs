/*
 * Holds the player's account state as sent by the server, plus queries over it. Teams are
 * dictionaries keyed by a prefix and index (t, kt, gt), and most lookups scan a list for the first
 * ID match. AP is text parsed on each read or add. Guild buildings and the knights guild live on
 * ClientData.instance and are refreshed by coroutines that step ServerUtil.RESTCall, so the
 * caller's coroutine must drive them. A lazily built static map turns localized property captions
 * back into internal keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

public class UserDataObject
{
	public UserDataObject()
	{
	}

	//コレクションで通信する場合に無視する名前（Json生成の条件）
    public static string[] GetIgnoreCollectionNames(string[]neededNames)
    {
		// Starts from all twelve names and removes each one in neededNames; unknown names are
		// ignored, so passing Units and Gold returns the other ten in listed order, and an empty
		// array returns all twelve.
		List<string> names = new List<string>();
        names.Add("Guild");
        names.Add("PVP");
		names.Add("Stage");
		names.Add("Item");
		names.Add("Team");
		names.Add("Units");
		names.Add("Skills");
		names.Add("Gold");
		names.Add("Gem");
		names.Add("Friends");
		names.Add("UserData");
		names.Add("LotteryProbability");

		//提供されたものは除く
		foreach(string n in neededNames) {
			names.Remove(n);
		}
		return names.ToArray();
	}

	public RaidPoint raidPoint;
	public int loginRewardCounter;

	#region --PROPERITIES--
    public AvatarRef avatar { get; set; }
    public UserRef user { get; set; }
	public int gem { get; set; }
	public int igem { get; set; }
	public int agem { get; set; }
	public int gold { get; set; }
	public int karma { get; set; }

	public string guild { get; set; }

	public int wins { get; set; }
	public int loses { get; set; }
	public int ranking { get; set; }

	public string objectId { get; set; }
	public string createdAt { get; set; }
	public string updatedAt { get; set; }

	public int room { get; set; }

	public string lobbyGOPath { get; set; }

	//所持能力魔成分はこちらに
	public List<UnitObject> units { get; set; }
	public int unitCap { get; set; }
	
	//TEAMたち
	public Dictionary<string, List<int>> team { get; set; }
	public int teamCap { get; set; }
	public int teamCurrent { get; set; }
    public Dictionary<string, List<int>> knightGVETeam { get; set; }
    public int knightGVETeamCurrent { get; set; }
    public Dictionary<string, List<int>> knightGVGTeam { get; set; }
    public int knightGVGTeamCurrent { get; set; }
    /// <summary>
    /// Index -1 means teamCurrent, and the key is t plus the index (index 2 reads t2). A null or
    /// empty dictionary gives null; otherwise the stored list itself is returned, so edits to it
    /// change the team.
    /// </summary>
    public List<int> GetTeamList(int index = -1)
    {
        if (index == -1)
        {
            index = teamCurrent;
        }
        if (team == null)
        {
            return null;
        }
        if (team.Count == 0)
        {
            return null;
        }
        List<int> ret = team["t" + index];
        if (ret == null)
        {
            team.Add("t" + index, new List<int>());
            ret = team["t" + index];
        }
        return ret;
    }
    /// <summary>
    /// Same lookup with kt keys and knightGVETeamCurrent, except a null dictionary yields a new
    /// empty list while an empty one still yields null.
    /// </summary>
    public List<int> GetKnightGVETeamList(int index = -1)
    {
        if (index == -1)
        {
            index = knightGVETeamCurrent;
        }
        if (knightGVETeam == null)
        {
            return new List<int>();
        }
        if (knightGVETeam.Count == 0)
        {
            return null;
        }
        List<int> ret = knightGVETeam["kt" + index];
        if (ret == null)
        {
            knightGVETeam.Add("kt" + index, new List<int>());
            ret = knightGVETeam["kt" + index];
        }
        return ret;
    }
    public List<int> GetKnightGVGTeamList(int index = -1)
    {
        if (index == -1)
        {
            index = knightGVGTeamCurrent;
        }
        if (knightGVGTeam == null)
        {
            return new List<int>();
        }
        if (knightGVGTeam.Count == 0)
        {
            return null;
        }
        List<int> ret = knightGVGTeam["gt" + index];
        if (ret == null)
        {
            knightGVGTeam.Add("gt" + index, new List<int>());
            ret = knightGVGTeam["gt" + index];
        }
        return ret;
    }
    /// <summary>
    /// Joins kt0, kt1 and kt2 in that order into a new list, keeping duplicates; a null or empty
    /// dictionary gives an empty list.
    /// </summary>
    public List<int> GetKnightGVETeamAllList()
    {
        List<int> ret = new List<int>();

        for (int n = 0; n < 3; n++)
        {
            if (knightGVETeam == null)
            {
                return new List<int>();
            }
            if (knightGVETeam.Count == 0)
            {
                return new List<int>();
            }
            List<int> nowTeam = knightGVETeam["kt" + n];
            if (nowTeam == null)
            {
                knightGVETeam.Add("kt" + n, new List<int>());
                nowTeam = knightGVETeam["kt" + n];
            }
            for (int i = 0; i < nowTeam.Count; i++)
            {
                ret.Add(nowTeam[i]);
            }
        }
        return ret;
    }
    public List<int> GetKnightGVGTeamAllList()
    {
        List<int> ret = new List<int>();

        for (int n = 0; n < 3; n++)
        {
            if (knightGVGTeam == null)
            {
                return new List<int>();
            }
            if (knightGVGTeam.Count == 0)
            {
                return new List<int>();
            }
            List<int> nowTeam = knightGVGTeam["gt" + n];
            if (nowTeam == null)
            {
                knightGVGTeam.Add("gt" + n, new List<int>());
                nowTeam = knightGVGTeam["gt" + n];
            }
            for (int i = 0; i < nowTeam.Count; i++)
            {
                ret.Add(nowTeam[i]);
            }
        }
        return ret;
    }

    public static int GetMainUnitID(UserDataObject userData)
    {
        foreach (UnitObject u in userData.units)
        {
            if (UnitDataObject.IsMyMainUnit(u.id))
            {
                return u.id;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gives each empty team list one entry, the main unit ID, or -1 with no main unit. Only the
    /// value lists change, not the dictionary, so the foreach stays valid.
    /// </summary>
    public static void CorrectTeamData(UserDataObject userData)
    {

        foreach (KeyValuePair<string, List<int>> pair in userData.team)
        {
            if (pair.Value.Count == 0)
                pair.Value.Add(GetMainUnitID(userData));
        }
    }

	public string AP { get; set; }
	public long lastAPUpdate { get; set; }// different from other server object, os.time() in UTC
	
	public DateTime GetTimeFromAPUpdate()
	{
		return DateTime.Now;
	}

	private int _dp;	// just a last session config. 
	public int DP
	{
		get { return _dp; }
		set { _dp=value; }
	}
	
	public List<string> friends{ get; set; }
	public int friendCap{ get; set; }
	
	public class AllyCoolDownSecObject
	{
		public string allyUID; 
		public long sec;
	}
	
	public List<AllyCoolDownSecObject> allyCoolDownSecs { get; set; }
	
	/// <summary>
	/// First matching entry wins; none gives 0. The result is stored time minus approximate server
	/// time plus the configured allyCoolDownSec: a time 60 seconds ago with a 300 setting gives
	/// 240, and it turns negative once the setting has passed.
	/// </summary>
	public int GetAllyCoolDownSec(string allyUID)
	{
		foreach (AllyCoolDownSecObject o in allyCoolDownSecs)
		{
			if (o.allyUID == allyUID) {
				int coolDownSec = int.Parse(ClientData.instance.StaticRuleConfig["allyCoolDownSec"]);
				// The seconds count from a 1970-01-01 base, and the 9 hours turn UTC into Japan
				// time. Example: sec 0 gives 1970-01-01 09:00.
				DateTime coolDownJapanTime = new DateTime(1970, 1, 1).AddTicks(o.sec * TimeSpan.TicksPerSecond);
				coolDownJapanTime = coolDownJapanTime.AddHours (9);
				DateTime nowTime = ClientData.GetApproxServerTime(false);
				
				TimeSpan span = coolDownJapanTime - nowTime;

				// TimeSpan.TotalSeconds covers the whole span, truncated to whole seconds.
				return (int)span.TotalSeconds + coolDownSec;
			}
		}
		return 0;
	}
	
	public List<ObjectContainer> items { get; set; }
	public List<ObjectContainer> skills { get; set; }
	public List<SkillObject> skillObjs { get; set; }
	
	public StageCache stageCache { get; set; }
	public string publicID { get; set; }

	public string UID { get; set; }
	
	public List<EventQueueObject> eventQueue { get; set; }

	public string langDiff;

	//for festival's quest info
	public Dictionary<string, int> questProgress { get; set; }
	//2D array, 1st index is QuestArea, 2nd is stageID
	//the content at [Area][Stage] should be composed with [02][01][00] in 3 bits
	//if there is no record for a certain quest, should return a value of 0
	public Dictionary<string, int[]> questComplete { get; set; }
	
	public string buildingDate500 { get; set; }
	
	/// <summary>
	/// True when the area has a non-null array long enough for questID and that entry is positive;
	/// which difficulty bits are set does not matter here.
	/// </summary>
	public bool IsQuestPass(int areaID,int questID)
	{
		if (questComplete != null && questComplete.ContainsKey(areaID.ToString()) && questComplete[areaID.ToString()] != null && questID < questComplete[areaID.ToString()].Length && questComplete[areaID.ToString()][questID] > 0) {
			return true;
		}
		return false;
	}
	
	public List<UnitLibraryObj> unitsLibrary { get; set; }

	public string clubEndDate { get; set; }
	public string clubLastGetTime { get; set; }

	private List<WeaponObject> _weapons = new List<WeaponObject >();
	public List<WeaponObject> weapons {
		get {return _weapons;}
		set {_weapons = value;}
	}

	private Dictionary<string,List<WeaponObject>> _equipments = new Dictionary<string,List<WeaponObject>>();
	public Dictionary<string,List<WeaponObject>> equipments {
		get {return _equipments;}
		set {_equipments = value;}
	}
	public int weaponSlotsLimit { get; set; }


	//for checking whether user need to download full version asset bundle
	public string fullVerURL {get;set;}
	public string fullVerImgURL {get;set;}
	public string fullVerMsg { get; set; }

	//for the master data use during LoadTime
	public WebMasterData[] masterData { get; set;}

	#endregion --PROPERITIES--
	
	public static int GetMaxAPFromLevel(int level)
	{
		LevelInfoObject l = ClientData.GetLevelInfo(level);
		return l.apLimit;
	}
	
	/// <summary>
	/// Unparseable text leaves ret at 0; 12.7 is truncated to 12.
	/// </summary>
	public int GetAP()
	{
		double ret = 0;
		double.TryParse(this.AP, out ret);
		return (int)ret;
	}
	
	/// <summary>
	/// The cap follows the highest main-unit level, starting from 1: main units at levels 8 and 15
	/// use level 15, and no main unit uses level 1.
	/// </summary>
	public int GetAPMax()
	{
		int maxLv = 1;
		for (int n = 0; n < units.Count; n++) {
			if (UnitDataObject.IsMyMainUnit(units[n].id) == false) continue;
				maxLv = Math.Max(maxLv, units[n].GetLv());
		}
		return GetMaxAPFromLevel(maxLv);
	}
	
	/// <summary>
	/// Negative n subtracts; unparseable text counts as 0, so the result becomes n.
	/// </summary>
	public void AddAP(int n)
	{
		double curAP = 0;
		double.TryParse(this.AP, out curAP);
		curAP += n;
		this.AP = curAP.ToString();
	}
	
    /// <summary>
    /// The leader is the first ID of the current team matched in units; null for no team, an empty
    /// team or no match.
    /// </summary>
    public UnitObject GetLeader()
    {
        List<int> team = GetTeamList();
        if (team == null)
            return null;
		if (team.Count <= 0)
            return null;

		for (int n = 0; n < units.Count; n++) {
			if (units[n].id == team[0]) {
				return units[n];
			}
		}
		return null;
	}
	
	public UnitObject GetUnitObjByID(int unitID)
	{
		for (int n = 0; n < units.Count; n++)
		{
			if (units[n].id == unitID)
			{
				return units[n];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Count from the first entry with this id, or 0 if absent; GetSkillCount does the same over
	/// skills.
	/// </summary>
	public int GetItemCount(int id)
	{
		for (int n = 0; n < items.Count; n++)
		{
			if (items[n].id == id)
			{
				return items[n].num;
			}
		}
		return 0;
	}
	 
	public int GetSkillCount(int id)
	{
		for (int n = 0; n < skills.Count; n++)
		{
			if (skills[n].id == id)
			{
				return skills[n].num;
			}
		}
		return 0;
	}
	
	public UnitLibraryObj GetUnitLibraryObjByID(int unitID)
	{
		for (int n = 0; n < unitsLibrary.Count; n++)
		{
			if (unitsLibrary[n].id == unitID)
			{
				return unitsLibrary[n];
			}
		}
		return null;
	}

	static Dictionary<string, string>.Enumerator propertyKeyIter;
	/// <summary>
	/// Localized caption to internal property key; null until GetPropStrFromCap first runs.
	/// </summary>
	static Dictionary<string, string> propertyKeyRevMap = null;

	/// <summary>
	/// Advances the shared cursor and returns its key; past the last entry it restarts at the
	/// first, so repeated calls cycle through all keys.
	/// </summary>
	public static string GetNextPropStr()
	{
		if (propertyKeyRevMap == null)
			GetPropStrFromCap(string.Empty);
		if (!propertyKeyIter.MoveNext())
		{
			propertyKeyIter = propertyKeyRevMap.GetEnumerator();
			propertyKeyIter.MoveNext();
		}
		return propertyKeyIter.Current.Value;
	}
	
	public static string PropStrReset()
	{
		if (propertyKeyRevMap == null)
			GetPropStrFromCap(string.Empty);
		propertyKeyIter = propertyKeyRevMap.GetEnumerator();
		propertyKeyIter.MoveNext();
		return propertyKeyIter.Current.Value;
	}
	
	/// <summary>
	/// Builds the map on the first call, then looks cap up. An unknown caption returns null, since
	/// TryGetValue overwrites temp with the default. The error log for a language other than cht
	/// does not stop the build.
	/// </summary>
	public static string GetPropStrFromCap(string cap)
	{

		if (propertyKeyRevMap == null)
		{
			if (Caption.Get("LanguageVersion") != "cht")
				Debug.LogError("Whoa whoa whoa!!");
			List<string>cList = new List<string>();
			cList.Add(Caption.Get("Seniority"));
			cList.Add(Caption.Get("Level"));
			cList.Add(Caption.Get("UnitClass"));
			cList.Add(Caption.Get("UnitElem"));
			cList.Add(Caption.Get("Dodge"));
			cList.Add(Caption.Get("Defence"));
			cList.Add(Caption.Get("Accuracy"));
			cList.Add(Caption.Get("CriticalHit"));
			cList.Add(Caption.Get("LimitBreak"));
			cList.Add(Caption.Get("MoveType"));
			propertyKeyRevMap = LanguageLoader.GetInstance().GenerateRevMap(cList);

			propertyKeyRevMap.Add(Caption.Get("Attack"), "Attack");
			propertyKeyRevMap.Add(Caption.Get("MagicPower"), "MagicPower");
			propertyKeyRevMap.Add(Caption.Get("Move"), "Move");
			propertyKeyRevMap.Add(Caption.Get("UnitProp_0"), "HP");

			// The cursor is taken after every Add, because changing a dictionary makes an earlier
			// enumerator throw on MoveNext.
			propertyKeyIter = propertyKeyRevMap.GetEnumerator();
		}

		string temp = string.Empty;
		propertyKeyRevMap.TryGetValue(cap, out temp);
		return temp;
	}
	
	/// <summary>
	/// diff -1 asks whether any difficulty is recorded; diff 0 to 4 tests that bit, since &lt;&lt;
	/// binds tighter than &amp;. A stored 5 (binary 101) passes diff 0 and 2 but not 1. Bad
	/// arguments, a missing area or a short array give false.
	/// </summary>
	public bool QuestPassed(int areaID, int stageID, int diff = -1)
	{
		if (areaID < 0 || stageID < 0 || (diff < -1 || diff > 4) || questComplete == null)
		{
			return false;
		}
		int [] stageComplete = null;
		if (questComplete != null
			&& questComplete.TryGetValue(areaID.ToString(), out stageComplete)
			&& stageComplete != null
			&& stageComplete.Length > stageID)
		{
			int diffComplete = stageComplete[stageID];
			if (diff == -1)
			{
				return (stageComplete[stageID] != 0);
			}
			else if ((1 << diff & diffComplete) != 0)
			{

				return true;
			}
		}
		return false;
	}

	// a dictionary of <supply idList, needed num of that skill>
	public Dictionary<int /*skillID*/, int /* needed Num */> CheckSkillPossessed(int checkMin, int supplyMin)
	{
		// Checks the three skill slots of each current team unit; slot n is fixed when fixedSkill
		// has more than n entries. Each skill ID keeps the amount from its first slot seen. Null
		// with no team; IDs lacking unit data or an owned unit are skipped.
		Dictionary<int, int> result = new Dictionary<int, int>();

		List<int> teamlist = GetTeamList();
		if (teamlist == null)
		{
			return null;
		}
		foreach (int unitID in teamlist)
		{
			UnitDataObject unitData = ClientData.GetUnitData(unitID);
			UnitObject objUnit = GetUnitObjByID(unitID);
			if (unitData == null || objUnit == null)
			{
				continue;
			}

			int doNeedSupplySkillNum = needSupplySkill(checkMin, supplyMin, objUnit.skill1, (unitData.fixedSkill.Count > 0));
			if (doNeedSupplySkillNum > 0 && ! result.ContainsKey(objUnit.skill1))
			{
				result.Add(objUnit.skill1, doNeedSupplySkillNum);
			}
			doNeedSupplySkillNum = needSupplySkill(checkMin, supplyMin, objUnit.skill2, (unitData.fixedSkill.Count > 1));
			if (doNeedSupplySkillNum > 0 && ! result.ContainsKey(objUnit.skill2))
			{
				result.Add(objUnit.skill2, doNeedSupplySkillNum);
			}
			doNeedSupplySkillNum = needSupplySkill(checkMin, supplyMin, objUnit.skill3, (unitData.fixedSkill.Count > 2));
			if (doNeedSupplySkillNum > 0 && ! result.ContainsKey(objUnit.skill3))
			{
				result.Add(objUnit.skill3, doNeedSupplySkillNum);
			}
		}

		// Removals are gathered first because removing from a Dictionary while enumerating it
		// throws.
		List<int> willRemoveList = new List<int>();
		foreach (KeyValuePair<int, int> pair in result)
		{
			ClientData.ShopItem item = ClientData.instance.GetShopContent(ShopItemType.Skill, pair.Key);
			if (item == null || item.currency != GameCurrency.Gold)
			{
				willRemoveList.Add(pair.Key);
			}
		}
		foreach (int removeSkillId in willRemoveList)
		{
			result.Remove(removeSkillId);
		}

		return result;
	}

	/// <summary>
	/// Fewer than checkMin owned gives supplyMin minus the owned count, else -1; an empty
	/// (negative) or fixed slot also gives -1. checkMin 2, supplyMin 5 and one owned gives 4;
	/// results of 0 or less are ignored by the caller.
	/// </summary>
	public static int needSupplySkill(int checkMin, int supplyMin, int sID, bool isFixed)
	{
		int ret = -1;
		if (sID >= 0 && ! isFixed)
		{
			int skillNum = ClientData.instance.GetSkillNum(sID);
			if (skillNum < checkMin)
			{
				ret = supplyMin - skillNum;
			}
		}
		return ret;
	}

	/// <summary>
	/// Kept on ClientData.instance, so all UserDataObject instances share one list.
	/// </summary>
	public List<KnightsGuildBuilding> GuildBuildings { get { return ClientData.instance.guildBuildings_; } private set { ClientData.instance.guildBuildings_ = value; } }
	public delegate void UpdateGuildBuildSimple2Func(string s);
	public IEnumerator UpdateGuildBuildSimple()
	{
		return UpdateGuildBuildSimple2(
		delegate(string s) {
			return;
		});
	}

	/// <summary>
	/// Skips when there is neither a guild object nor a guildID. Each value yielded by RESTCall is
	/// passed up. Failure hands func the raw result, an err-prefixed result the caption for it;
	/// otherwise GuildBuildings becomes the parsed list sorted by building_id ascending and func is
	/// not called.
	/// </summary>
	public IEnumerator UpdateGuildBuildSimple2(UpdateGuildBuildSimple2Func func)
	{
		string id = string.Empty;
		if (KnightsGuild == null && string.IsNullOrEmpty(guildID))
		{
			yield break;
		}
		else
		{
			id = guildID;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("guildID", id);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("ListGuildBuild", param, SRO);
		while (e.MoveNext()) { yield return e.Current; }
		if (SRO.IsFailed)
		{
			Debug.LogWarning("ListGuildBuild failed!!!");
			func(SRO.Result);
		}
		else
		{
			// The length check keeps Substring from throwing on results shorter than three
			// characters.
			if (SRO.Result.Length >= "err".Length && SRO.Result.Substring(0, "err".Length).Equals("err"))
			{
				func(Caption.Get(SRO.Result));
			}
			else
			{
				GuildBuildings = JsonMapper.ToObject<List<KnightsGuildBuilding>>(SRO.Result);
				GuildBuildings.Sort(delegate(KnightsGuildBuilding a, KnightsGuildBuilding b)
				{
					return a.building_id.CompareTo(b.building_id);
				});
			}
		}
	}

	// ギルド建物情報取得する
	public IEnumerator UpdateGuildBuild(bool closeConnectingPageWhenEnd = true)
	{
		// The callback stores any error in a captured local read after the inner coroutine ends,
		// and a non-empty one is shown as a message. With closeConnectingPageWhenEnd false the
		// connecting page stays open for the caller.
		string id = string.Empty;
		if (KnightsGuild == null && string.IsNullOrEmpty(guildID))
		{
			yield break;
		}
		else
		{
			id = guildID;
		}

		BaseLobbyMode.instance.OpenConnectingPage();

		string error = string.Empty;
		IEnumerator e =
			UpdateGuildBuildSimple2(
		delegate(string s)
		{
			error = s;
			return;
		});
		while (e.MoveNext()) { yield return e.Current; }
		if (!string.IsNullOrEmpty(error) && BaseLobbyMode.instance != null)
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), error, null);
		}

		if (closeConnectingPageWhenEnd)
		{
			BaseLobbyMode.instance.CloseConnectingPage();
		}
	}

	/// <summary>
	/// Camps 0 and 1 use the player's guild buildings, camp 3 the current quest's enemy buildings;
	/// anything else, or no quest, gives a new empty list.
	/// </summary>
	public List<KnightsGuildBuilding> GetKnightsGuildBuildings(int teamCamp)
	{
		switch (teamCamp)
		{
		case 0: // TEAM_CAMP_PLAYER
		case 1: // TEAM_CAMP_PLAYER_ALLY
			return GuildBuildings;
		case 3: // TEAM_CAMP_GVE_NON_PLAYER
			if (SceneController.GetInstance() != null && SceneController.GetInstance().quest != null)
			{
				return SceneController.GetInstance().quest.enemyGuildBuildings;
			}
			break;
		default:
			break;
		}
		return new List<KnightsGuildBuilding>();
	}

	/// <summary>
	/// Returns parameter1 of the first building whose static data matches its level and id, is of
	/// Tactics type and targets this skill type, so bonuses are not summed; no match gives 0.
	/// </summary>
	public int GetKnightGuildSkillPowerBonus(Skill skill, int teamCamp)
	{
		List<KnightsGuildBuilding> guildBuildings = GetKnightsGuildBuildings(teamCamp);
		foreach (KnightsGuildBuilding building in guildBuildings)
		{
			GuildBuilding staticData = ClientData.GetGuildBuildingStaticData(delegate(GuildBuilding o)
			{
				return o.lv == building.lv && o.id == building.id && o.type == (int)GuildBuilding.Type.Tactics && o.target1 == (int)skill.skillType;
			});
			if (staticData != null)
			{
				return staticData.parameter1;
			}
		}
		return 0;
	}

	public int GetKnightGuildElementPowerBonus(int element, int teamCamp)
	{
		List<KnightsGuildBuilding> guildBuildings = GetKnightsGuildBuildings(teamCamp);
		foreach (KnightsGuildBuilding building in guildBuildings)
		{
			GuildBuilding staticData = ClientData.GetGuildBuildingStaticData(delegate(GuildBuilding o)
			{
				return o.lv == building.lv && o.id == building.id && o.type == (int)GuildBuilding.Type.Element && o.target1 == element;
			});
			if (staticData != null)
			{
				return staticData.parameter1;
			}
		}
		return 0;
	}

	public KnightsGuildObject KnightsGuild { get { return ClientData.instance.knightsGuild_; } set { ClientData.instance.knightsGuild_ = value; } }
	/// <summary>
	/// Empty guildID clears KnightsGuild without a request. A failed call shows an error and a []
	/// result logs one, both keeping the previous KnightsGuild; otherwise the first parsed entry is
	/// used, and an empty parse clears it.
	/// </summary>
	public IEnumerator UpdateKnightsGuild()
	{
		if (guildID == null || guildID == string.Empty)
		{
			KnightsGuild = null;
			yield break;
		}
		
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("guildID", guildID);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetGuildList", param, SRO);
        while (e.MoveNext()) { yield return e.Current; }
        if (SRO.IsFailed)
        {
            Debug.LogWarning("GetGuildList failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
		else if (SRO.Result == "[]")
		{
			Debug.LogError("guildID:" + guildID + " not found.");
		}
        else
        {
			List<KnightsGuildObject> newResult = JsonMapper.ToObject<List<KnightsGuildObject>>(SRO.Result);
			// 1件の返事期待なので先頭を使う
			if (newResult == null || newResult.Count < 1)
			{
				Debug.LogError("Json error!");
				KnightsGuild = null;
			}
			else
			{
				KnightsGuild = newResult[0];
			}
        }
	}

	public bool guildActive { get; set; }
	public string guildID { get; set; }
	public int guildPoint { get; set; }
	public DateTime joinDate { get; set; }
	public string selfIntro { get; set; }
	public string guildJob { get; set; }
	public int guildJobLevel { get; set; }
	public string guildTitle { get; set; }
	public string guildReason { get; set; }
	public string guildBootyType { get; set; }
	public int guildBootyItem { get; set; }
	public int guildActivityPoint { get; set; }
}
