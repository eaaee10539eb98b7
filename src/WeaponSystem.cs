/*
 * Keeps the client's copy of the player's weapons in step with the server and derives what the
 * weapon screens show from it. A weapon sits either in the inventory list UserData.weapons or in
 * one unit's slot list inside UserData.equipments, which is keyed by the unit ID as a decimal
 * string. Query methods find weapons, work out stats, and filter and sort lists. Stats are the
 * basic values grown by rarity and level, plus forge bonuses as a per-mille share of basic, plus
 * flat enchant values. Each coroutine request first checks level, ownership and cost locally, then
 * awaits ServerUtil.RESTCall, then on success writes the reply back through SetWeapon,
 * SetEquipment and SetCostValue. It always finishes by calling wro.Done. Methods with an optional
 * unit ID search that unit's equipment when the ID is 0 or more, and the inventory otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Weapon system.
/// </summary>
public class WeaponSystem {
	// ------------------------ Get Client Data ------------------------ //
	/// <summary>
	/// Gets the user cache leader equipment.
	/// </summary>
	/// <returns>The user cache leader equipment.</returns>
	/// <param name="uid">Uid.</param>
	/// <param name="unitID">Unit I.</param>
	/// <param name="weapon_id">Weapon_id.</param>
	public WeaponObject GetUserCacheLeaderEquipment(string uid, int unitID, string weapon_id = null) {
		// Looks up a weapon equipped by any known player, not only the local one, so an empty UID
		// returns null before any search.
		if(string.IsNullOrEmpty(uid)) {
			return null;
		}

		// The user record is searched in a fixed order: known user data by UID, then the friend
		// cache, then the raid cache. Each later source is consulted only while nothing has been
		// found yet.
		UserDataObject uData = ClientData.instance.GetUserDataWithUID(uid);
		if(uData == null && ClientData.instance.friendUserDataCache != null) {
			uData = ClientData.instance.friendUserDataCache.Find(uo => uid.Equals(uo.UID));
		}
		if(uData == null && ClientData.instance.raidUserDataCache != null) {
			uData = ClientData.instance.raidUserDataCache.Find(uo => uid.Equals(uo.UID));
		}
		// The ally cache is a single record rather than a list, so it is taken as a last resort
		// without comparing its UID against the one asked for.
		if(uData == null && ClientData.instance.allyUserCache != null) {
			uData = ClientData.instance.allyUserCache;
		}
		if(uData == null) {
			return null;
		}

		// Equipment keys are unit IDs as strings, so the int is converted with ToString before
		// every lookup.
		if(!uData.equipments.ContainsKey(unitID.ToString())) {
			return null;
		}

		if(uData.equipments.ContainsKey(unitID.ToString())) {
			List<WeaponObject> weaponList = uData.equipments[unitID.ToString()];
			if(weaponList == null) {
				return null; // Error
			}
			// With a weapon_id the result is the equipped weapon whose uuid matches it, or null if
			// none matches; there is no fallback to the first slot.
			if(weapon_id != null) {
				foreach(WeaponObject weapon in weaponList) {
					if(weapon.uuid == weapon_id) {
						return weapon;
					}
				}
			}
			else if(uData.equipments[unitID.ToString()].Count > 0) {
				// Without a weapon_id the first slot is returned; a unit with an empty slot list
				// falls through to null.
				return uData.equipments[unitID.ToString()][0];
			}
		}

		return null;
	}

	/// <summary>
	/// 檢查錢是否足夠
	/// </summary>
	/// <returns><c>true</c>, if weapon cost enough was checked, <c>false</c> otherwise.</returns>
	/// <param name="dataList">Data list.</param>
	public bool CheckWeaponCostEnough(List<WeaponCostDesignTable.CostData> dataList) {
		// Returns true only if every cost entry is covered by the owned amount of that type and
		// item, and stops at the first shortfall. Because ret starts false, an empty list returns
		// false.
		bool ret = false;
		for(int i = 0; i < dataList.Count; i++) {
			ret = ClientData.instance.GetAnyNum(dataList[i].type, dataList[i].itemID) >= dataList[i].amount;
			if(!ret)
				break;
		}
		return ret;
	}

	/// <summary>
	/// 检查武器突破
	/// </summary>
	/// <returns><c>true</c>, if weapon can reform was checked, <c>false</c> otherwise.</returns>
	/// <param name="weapon">Weapon.</param>
	/// <param name="idx">Index.</param>
	public bool CheckWeaponCanReform(WeaponObject weapon, int idx) {
		// The five reform steps each have their own minimum weapon level, stored as constants in
		// the design table; idx picks the step.
		var lvList = new List<int>() {
			(int)GameConstDesignTable.BASIC.REFORM_LIMIT_01,
			(int)GameConstDesignTable.BASIC.REFORM_LIMIT_02,
			(int)GameConstDesignTable.BASIC.REFORM_LIMIT_03,
			(int)GameConstDesignTable.BASIC.REFORM_LIMIT_04,
			(int)GameConstDesignTable.BASIC.REFORM_LIMIT_05,
		};

		// Any step index of 5 or more is outside the table and rejected.
		if(idx >= lvList.Count)
			return false;

		// For example, if step 0 needs level 10, a level 9 weapon is rejected.
		int lv = ClientData.instance.constDesignTable.GetConstValue(lvList[idx]);
		if(weapon.lv < lv)
			return false;

		// A step can only be added once all earlier steps exist and this one does not, that is
		// when idx is at least reform.Count. ReformWeaponRequest clamps the index to reform.Count,
		// so in practice only the next free step passes.
		if(weapon.reform.Count > idx)
			return false;

		return true;
	}

	/// <summary>
	/// 检查武器附魔
	/// </summary>
	/// <returns><c>true</c>, if weapon can enchant was checked, <c>false</c> otherwise.</returns>
	/// <param name="weapon">Weapon.</param>
	/// <param name="idx">Index.</param>
	public bool CheckWeaponCanEnchant(WeaponObject weapon, int idx) {
		// Enchanting has three slots, each gated only by a minimum weapon level. Unlike reform
		// there is no check on existing enchants, so an occupied slot can be enchanted again.
		var lvList = new List<int>() {
			(int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_01,
			(int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_02,
			(int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_03,
		};

		// Slot indexes of 3 or more are rejected.
		if(idx >= lvList.Count)
			return false;

		// The weapon's level must reach the constant for this slot.
		int lv = ClientData.instance.constDesignTable.GetConstValue(lvList[idx]);
		if(weapon.lv < lv)
			return false;

		return true;
	}

	/// <summary>
	/// 检查是否可以装备武器
	/// </summary>
	/// <returns><c>true</c>, if unit can equip weapon was checked, <c>false</c> otherwise.</returns>
	/// <param name="unitID">Unit I.</param>
	/// <param name="uuid">UUID.</param>
	public bool CheckUnitCanEquipWeapon(int unitID, string uuid) {
		// Only inventory weapons are checked, because GetWeapon does not search equipment lists.
		WeaponObject weapon = GetWeapon(uuid);
		if(weapon == null)
			return false;
		UnitDataObject unitData = ClientData.GetUnitData(unitID);
		WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		if(unitData == null)
			return false;
		// Check equip units first, then check weapon type.
		if(weaponData.equipedUnits != null && weaponData.equipedUnits.Count > 0) { // 検查是否持有
			if(weaponData.equipedUnits.Contains(unitID)) {
				return true;
			}
			return false;
		} else if(unitData.weapon_type == null) {
			return false;
		} else if(unitData.weapon_type.Contains(weaponData.type)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// 获取用户武器背包上限
	/// </summary>
	/// <returns>The weapon limit.</returns>
	public int GetWeaponLimit() {
		// The capacity is the base slot constant plus the extra slots bought through
		// ExpandSlotsRequest, which stores the server's count in weaponSlotsLimit.
		return ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.WEAPON_SLOT) + ClientData.instance.UserData.weaponSlotsLimit;
	}

	/// <summary>
	/// 获取用户武器实际数量
	/// </summary>
	/// <returns>The weapon count.</returns>
	public int GetWeaponCount() {
		// Counts inventory weapons only; equipped weapons live in the equipment dictionary and are
		// not included.
		return ClientData.instance.UserData.weapons.Count;
	}

	/// <summary>
	/// 获取抽取到的武器的uuid
	/// </summary>
	/// <returns>The new get weapon uuid list.</returns>
	/// <param name="ids">Identifiers.</param>
	public List<string> GetNewGetWeaponUuidList(List<int> ids) {
		// 获取手上的武器
		List<WeaponObject> tmpWeapons = new List<WeaponObject>();
		// New weapons are expected at the end of the inventory, so only the last ids.Count entries
		// are considered.
		for(int i = ClientData.instance.UserData.weapons.Count - ids.Count; i < ClientData.instance.UserData.weapons.Count; ++i) {
			tmpWeapons.Add(ClientData.instance.UserData.weapons[i]);
		}

		List<string> returnWeapons = new List<string>();
		List<int> indexCache = new List<int>();
		// Each requested id claims the first tail weapon with that id whose uuid is not yet taken.
		// If the same id appears twice, two different weapons are returned, for example ids [7, 7]
		// yield the uuids of two separate id-7 weapons.
		for(int i = 0; i < ids.Count; ++i) {
			int index = -1;
			for(int j = 0; j < tmpWeapons.Count; ++j) {
				// An id with no unclaimed match adds nothing, so the result can be shorter than
				// ids.
				if(tmpWeapons[j].id == ids[i] && !returnWeapons.Contains(tmpWeapons[j].uuid)) {
					returnWeapons.Add(tmpWeapons[j].uuid);
					index = j;
					break;
				}
			}
			if(index != -1) {
				indexCache.Add(index);
			}
		}
		// Indexes are removed from highest to lowest, so earlier removals do not shift the
		// positions still to be removed.
		indexCache.Sort();
		for(int i = indexCache.Count - 1; i >= 0; --i) {
			tmpWeapons.RemoveAt(indexCache[i]);
		}
		return returnWeapons;
	}

	/// <summary>
	/// 获取抽取到的武器的uuid
	/// </summary>
	/// <returns>The new get weapon uuid.</returns>
	/// <param name="id">Identifier.</param>
	public string GetNewGetWeaponUuid(int id) {
		// Scans from the end so the most recently added weapon with this design id wins; returns
		// an empty string when none exists.
		for(int i = ClientData.instance.UserData.weapons.Count - 1; i >= 0; --i) {
			if(ClientData.instance.UserData.weapons[i].id == id) {
				return ClientData.instance.UserData.weapons[i].uuid;
			}
		}
        return string.Empty;
	}

	/// <summary>
	/// 获取经过计算的副资源数据
	/// </summary>
	/// <returns>The handled sub cost data.</returns>
	/// <param name="mainData">Main data.</param>
	/// <param name="subData">Sub data.</param>
	public List<WeaponCostDesignTable.CostData> GetHandledSubCostData(List<WeaponCostDesignTable.CostData> mainData, List<WeaponCostDesignTable.CostData> subData) {
		// mainData and subData are read in parallel by index, so subData needs at least as many
		// entries as mainData.
		List<WeaponCostDesignTable.CostData> retList = new List<WeaponCostDesignTable.CostData>();
		for(int i = 0; i < mainData.Count; i++) {
			int hasCost = ClientData.instance.GetAnyNum(mainData[i].type, mainData[i].itemID);
			// The sub cost is scaled by the share of the main cost still missing. With a main
			// amount of 100 and 40 owned, the scale is (100 - 40) / 100 = 0.6. When the owned
			// amount covers the main cost, the scale is 0.
			float subScale = (mainData[i].amount - hasCost > 0) ? ((float)(mainData[i].amount - hasCost) / mainData[i].amount) : 0;
			WeaponCostDesignTable.CostData data = new WeaponCostDesignTable.CostData();
			data.type = subData[i].type;
			data.itemID = subData[i].itemID;
			// Rounds up, so a sub amount of 50 at scale 0.6 gives 30, and 10 at scale 0.25 gives 3
			// rather than 2.5. Any nonzero shortfall therefore costs at least 1 when the sub
			// amount is positive.
			data.amount = Mathf.CeilToInt(subData[i].amount * subScale);
			retList.Add(data);
		}
		return retList;
	}

	/// <summary>
	/// 获取武器combo
	/// </summary>
	/// <returns>The combo lv by weapon lv.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	public int GetComboLvByWeaponLv(string uuid, int unitID) {
		// Only the given unit's equipment is searched; a weapon not equipped there gives the
		// default combo of 1.
		WeaponObject weapon = GetEquipment(uuid, unitID);
		if(weapon == null)
			return 1;
		// The combo value comes from the level-up table row for the weapon's level, falling back
		// to 1 when the row is missing.
		WeaponLvUpDesignData weaponLvData = ClientData.instance.weaponLvUpDesignTable.GetWeaponLvUpDesignData(weapon.lv);

		return weaponLvData != null ? weaponLvData.combo_atk : 1;
	}

	/// <summary>
	/// 获取武器combo
	/// </summary>
	/// <returns>The combo lv by weapon lv.</returns>
	/// <param name="wo">Wo.</param>
	public int GetComboLvByWeaponLv(WeaponObject wo) {
		if(wo == null)
			return 1;
		WeaponLvUpDesignData weaponLvData = ClientData.instance.weaponLvUpDesignTable.GetWeaponLvUpDesignData(wo.lv);
		return weaponLvData != null ? weaponLvData.combo_atk : 1;
	}

	/// <summary>
	/// 获取下一级所需经验值
	/// </summary>
	/// <returns>The lv up need exp.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	public int GetWeaponLvUpNeedExp(string uuid, int unitID = -1) {
		// The next-level experience depends on both the current level and the design's
		// growup_type, so the design row is read first.
		WeaponObject weapon = (unitID > -1) ? GetEquipment(uuid, unitID) : GetWeapon(uuid);

		WeaponDesignData weaponDesignData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		// The filter methods treat a result below 1 as a weapon that cannot level further.
		return ClientData.instance.weaponLvUpDesignTable.GetNeedExp(weapon.lv, weaponDesignData.growup_type);
	}
	
	/// <summary>
	/// 根据武器类型过滤武器
	/// </summary>
	/// <returns>The weapons by filter.</returns>
	/// <param name="label">Label.</param>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetWeaponsByFilter(WeaponLabel label, WeaponListSortType type = WeaponListSortType.Seniority) {
		List<WeaponObject> weapons = ClientData.instance.UserData.weapons;
		// WeaponLabel.NONE matches every weapon, even one with no design data; other labels need
		// design data whose label matches as an int.
		List<WeaponObject> retWeapons = (weapons != null) ? weapons.FindAll((WeaponObject weapon) => {
			WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
			return (label == WeaponLabel.NONE) || 
										(weaponData != null && (int)weaponData.label == (int)label);  // 如果是none直接返回
		}) : new List<WeaponObject>();
		SortWeapons(type, ref retWeapons);
		return retWeapons;
	}

	/// <summary>
	/// 根据武器类型过滤武器
	/// </summary>
	/// <returns>The weapons by filter.</returns>
	/// <param name="label">Label.</param>
	/// <param name="rares">Rares.</param>
	/// <param name="types">Types.</param>
	/// <param name="notShowMaxLv">If set to <c>true</c> not show max lv.</param>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetWeaponsByFilter(WeaponLabel label, List<int> rares, List<int> types, bool notShowMaxLv, WeaponListSortType type = WeaponListSortType.Seniority) {
		List<WeaponObject> weapons = ClientData.instance.UserData.weapons;
		// Inventory weapons pass only if all conditions hold: optional level check, label, rarity
		// in rares and type in types. Empty rares or types lists therefore return nothing.
		List<WeaponObject> retWeapons = (weapons != null) ? weapons.FindAll((WeaponObject weapon) => {
			WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
			bool flag = true;
			if(notShowMaxLv) {
				// When notShowMaxLv is set, weapons whose next-level experience is below 1 are
				// dropped.
				int needExp = ClientData.instance.weaponLvUpDesignTable.GetNeedExp(weapon.lv, weaponData.growup_type);
				if(needExp < 1) {
					flag = false;
				}
			}
			return flag && 
										// 这里已经判断过label
										((label == WeaponLabel.NONE) || (weaponData != null && (int)weaponData.label == (int)label)) && // 如果是none直接返回
										rares.Contains(weaponData.rare) && 
										types.Contains(weaponData.type);
		}) : new List<WeaponObject>();
		SortWeapons(type, ref retWeapons);
		return retWeapons;
	}

	/// <summary>
	/// 根据装备类型过滤装备
	/// </summary>
	/// <returns>The equipments by filter.</returns>
	/// <param name="label">Label.</param>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetEquipmentsByFilter(WeaponLabel label, WeaponListSortType type = WeaponListSortType.Seniority) {
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
		// Results from every unit's slot list are gathered into one new list, in the dictionary's
		// enumeration order, before sorting.
		List<WeaponObject> retWeapons = new List<WeaponObject>();
		if(equipments != null) {
            // Each unit's slots are filtered by label the same way as the inventory filter.
            foreach(var weapons in equipments.Values) {
				retWeapons.AddRange(weapons.FindAll((WeaponObject weapon) => {
					WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
					return (label == WeaponLabel.NONE) || 
										(weaponData != null && (int)weaponData.label == (int)label);  // 如果是none直接返回
				}));
            }
		}
		SortWeapons(type, ref retWeapons);
		return retWeapons;
	}

	/// <summary>
	/// 根据装备类型过滤装备
	/// </summary>
	/// <returns>The equipments by filter.</returns>
	/// <param name="label">Label.</param>
	/// <param name="rares">Rares.</param>
	/// <param name="types">Types.</param>
	/// <param name="notShowMaxLv">If set to <c>true</c> not show max lv.</param>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetEquipmentsByFilter(WeaponLabel label, List<int> rares, List<int> types, bool notShowMaxLv, WeaponListSortType type = WeaponListSortType.Seniority) {
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        List<WeaponObject> retWeapons = new List<WeaponObject>();
        if(equipments != null) {
            foreach(var weapons in equipments.Values) {
				// Applies the same level, label, rarity and type rules as the inventory overload,
				// unit by unit.
				retWeapons.AddRange(weapons.FindAll((WeaponObject weapon) => {
					WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
					bool flag = true;
					if(notShowMaxLv) {
						int needExp = ClientData.instance.weaponLvUpDesignTable.GetNeedExp(weapon.lv, weaponData.growup_type);
						if(needExp < 1) {
							flag = false;
						}
					}
					return flag && 
										// 这里已经判断过label
										((label == WeaponLabel.NONE) || (weaponData != null && (int)weaponData.label == (int)label)) && // 如果是none直接返回
										rares.Contains(weaponData.rare) && 
										types.Contains(weaponData.type);
				}));
			}
        }
        SortWeapons(type, ref retWeapons);
        return retWeapons;
    }

	/// <summary>
	/// 获取可以出售的武器（filter）
	/// </summary>
	/// <returns>The can sell weapon list.</returns>
	/// <param name="rares">Rares.</param>
	/// <param name="types">Types.</param>
	/// <param name="notShowMaxLv">If set to <c>true</c> not show max lv.</param>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetCanSellWeaponListFilter(List<int> rares, List<int> types, bool notShowMaxLv, WeaponListSortType type = WeaponListSortType.Seniority) {
		// Only inventory weapons are candidates, so equipped weapons can never appear as sellable.
		List<WeaponObject> weapons = ClientData.instance.UserData.weapons;
		List<WeaponObject> retWeapons = (weapons != null) ? weapons.FindAll((WeaponObject weapon) => {
			WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
			if(notShowMaxLv) {
				int needExp = ClientData.instance.weaponLvUpDesignTable.GetNeedExp(weapon.lv, weaponData.growup_type);
				if(needExp < 1) {
					return false;
				}
			}
			// Locked weapons are excluded along with rarity and type mismatches; there is no label
			// condition here.
			return !weapon.locked && 
										rares.Contains(weaponData.rare) && 
										types.Contains(weaponData.type);
		}) : new List<WeaponObject>();
		SortWeapons(type, ref retWeapons);
		return retWeapons;
	}

	/// <summary>
	/// 获取可以出售的武器 （非锁定）
	/// </summary>
	/// <returns>The can sell weapon list.</returns>
	/// <param name="type">Type.</param>
	public List<WeaponObject> GetCanSellWeaponList(WeaponListSortType type = WeaponListSortType.Seniority) {
		List<WeaponObject> weapons = ClientData.instance.UserData.weapons;
		// Any unlocked inventory weapon qualifies.
		List<WeaponObject> retWeapons = (weapons != null) ? weapons.FindAll((WeaponObject weapon) => {
			return !weapon.locked;
		}) : new List<WeaponObject>();
		SortWeapons(type, ref retWeapons);
		return retWeapons;
	}

	/// <summary>
	/// 根据装备uuid，获得对应的unitid
	/// </summary>
	/// <returns>The unit identifiedr by equipment.</returns>
	/// <param name="uuid">UUID.</param>
	public int GetUnitIDByEquipment(string uuid) {
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        // Returns the unit ID parsed from the first equipment key whose list holds this uuid, or
        // -1 when the weapon is not equipped.
        foreach(KeyValuePair<string, List<WeaponObject>> kv in equipments) {
            WeaponObject retObj = kv.Value.Find(w => w.uuid == uuid);
            if(retObj != null)
                return System.Convert.ToInt32(kv.Key);
        }
        return -1;
    }

	/// <summary>
	/// 根据unitid获得对应unit的装备列表
	/// </summary>
	/// <returns>The unit equipments.</returns>
	/// <param name="unitid">Unitid.</param>
	public List<WeaponObject> GetUnitEquipments(int unitid) {
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        // Keys are decimal strings of the unit ID.
        string key = unitid.ToString();
        // An existing list is returned by reference, so changes to it change the user data. A unit
        // with no entry gets a fresh empty list that is not stored.
        return equipments.ContainsKey(key) ? equipments[key] : new List<WeaponObject>();
    }

	/// <summary>
	/// 获取武器1~3属性（basic+forge+enchant）
	/// </summary>
	/// <returns>The weapon attr.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public Dictionary<int, int> GetWeaponAttr(string uuid, int unitid = -1) {
		// A unit ID of 0 or more looks only in that unit's slots; -1 looks only in the inventory.
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return GetWeaponAttr(weapon);
	}

	/// <summary>
	/// 获取武器属性（basic+forge+enchant）
	/// </summary>
	/// <returns>The weapon attr.</returns>
	/// <param name="wo">Wo.</param>
	public Dictionary<int, int> GetWeaponAttr(WeaponObject wo) {
		// Totals are built in order: basic values first, then forge bonuses, then enchants. Forge
		// keys are always basic attribute types, so they already exist when added.
		Dictionary<int, int> retAttr = new Dictionary<int, int>();       // 属性  type : value
		Dictionary<int, int> basicAttr = GetWeaponBasicAttr(wo);
		foreach(KeyValuePair<int, int> kv in basicAttr)
			retAttr[kv.Key] = kv.Value;

		Dictionary<int, int> forgeAttr = GetWeaponForgeAttr(wo);
		// For example, a basic attack of 200 with a 15 percent forge bonus becomes 200 + 30 = 230.
		foreach(KeyValuePair<int, int> kv in forgeAttr)
			retAttr[kv.Key] += kv.Value;

		Dictionary<int, int> enchantAttr = GetWeaponEnchantAttr(wo);
		// Enchant types need not be basic types, so missing keys start at 0 before their value is
		// added.
		foreach(KeyValuePair<int, int> kv in enchantAttr) {
			if(!retAttr.ContainsKey(kv.Key))
				retAttr[kv.Key] = 0;
			retAttr[kv.Key] += kv.Value;
		}

		return retAttr;
	}

	/// <summary>
	/// 根据武器和unit获得武器的基础属性
	/// </summary>
	/// <returns>The weapon basic attr.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public Dictionary<int, int> GetWeaponBasicAttr(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return GetWeaponBasicAttr(weapon);
	}

	/// <summary>
	/// 获取武器基础属性（1~3属性）
	/// </summary>
	/// <returns>The weapon basic attr.</returns>
	/// <param name="weapon">Weapon.</param>
	// 武器的1~3属性
	public Dictionary<int, int> GetWeaponBasicAttr(WeaponObject weapon) {
		// A null weapon or missing design data yields an empty dictionary.
		Dictionary<int, int> retAttr = new Dictionary<int, int>();
		if(weapon == null) {
			return retAttr;
		}

		WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		if(weaponData == null) {
			return retAttr; // Error
		}

		// initialize
		retAttr[weaponData.base_type_1] = weaponData.base_1;
		retAttr[weaponData.base_type_2] = weaponData.base_2;
		retAttr[weaponData.base_type_3] = weaponData.base_3;

		// Growth is applied once for each level gained beyond 1. A weapon at level 1 or below
		// keeps only its base values.
		int lv = weapon.lv - 1;
		if(lv < 1) { // 不满1级表示为初始
			return retAttr; // Error
		}
		// Rarities other than 1 to 5 get no growth at all.
		switch(weaponData.rare) {
		case 1:
		case 2:
			// Rarity 1 and 2 raise one attribute per level in rotation. At weapon level 5, steps 1
			// to 4 add lv_plus_1 twice and lv_plus_2 and lv_plus_3 once each.
			for(int i = 1; i <= lv; i++) {
				int r = i % 3;
				if(r == 1) {
					retAttr[weaponData.base_type_1] += weaponData.lv_plus_1;
				} else if(r == 2) {
					retAttr[weaponData.base_type_2] += weaponData.lv_plus_2;
				} else if(r == 0) {
					retAttr[weaponData.base_type_3] += weaponData.lv_plus_3;
				}
			}
			break;
		case 3:
		case 4:
			// Rarity 3 and 4 raise two attributes per level in rotation (1 and 2, then 2 and 3,
			// then 3 and 1). At weapon level 5, steps 1 to 4 give attribute 1 three gains,
			// attribute 2 three gains and attribute 3 two.
			for(int i = 1; i <= lv; i++) {
				int r = i % 3;
				if(r == 1) {
					retAttr[weaponData.base_type_1] += weaponData.lv_plus_1;
					retAttr[weaponData.base_type_2] += weaponData.lv_plus_2;
				} else if(r == 2) {
					retAttr[weaponData.base_type_2] += weaponData.lv_plus_2;
					retAttr[weaponData.base_type_3] += weaponData.lv_plus_3;
				} else if(r == 0) {
					retAttr[weaponData.base_type_3] += weaponData.lv_plus_3;
					retAttr[weaponData.base_type_1] += weaponData.lv_plus_1;
				}
			}
			break;
		case 5:
			// Rarity 5 multiplies by the full weapon level rather than by the levels gained, so a
			// level 5 weapon adds five times each increment.
			retAttr[weaponData.base_type_1] += weaponData.lv_plus_1 * weapon.lv;
			retAttr[weaponData.base_type_2] += weaponData.lv_plus_2 * weapon.lv;
			retAttr[weaponData.base_type_3] += weaponData.lv_plus_3 * weapon.lv;
			break;
		}
		return retAttr;
	}

	/// <summary>
	/// 获取武器突破属性
	/// </summary>
	/// <returns>The weapon forge attr.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public Dictionary<int, int> GetWeaponForgeAttr(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return GetWeaponForgeAttr(weapon);
	}

	/// <summary>
	/// 获取武器突破属性
	/// </summary>
	/// <returns>The weapon forge attr.</returns>
	/// <param name="weapon">Weapon.</param>
	public Dictionary<int, int> GetWeaponForgeAttr(WeaponObject weapon) {
		// Forge bonuses are proportions of the basic values, so basic attributes are computed
		// first even though the null checks follow.
		Dictionary<int, int> basicAttr = GetWeaponBasicAttr(weapon);
		Dictionary<int, int> retForgeAttr = new Dictionary<int, int>(); // type, value

		if(weapon == null) {
			return retForgeAttr;
		}
		WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		if(weaponData == null) {
			return retForgeAttr; // Error
		}
		// Reform entries hold an index 0 to 2 that picks one of the three base attribute types.
		List<int> idxToBasicAttrList = new List<int>() {
			weaponData.base_type_1, weaponData.base_type_2, weaponData.base_type_3
		};
		List<int> forgeValueList = new List<int>() {
			weaponData.forge_p1, weaponData.forge_p2, weaponData.forge_p3, weaponData.forge_p4, weaponData.forge_p5
		};
		Dictionary<int, int> tmpForgeAttr = new Dictionary<int, int>(); // data_1 ~ 3, value
		// The position i in the reform list chooses which forge value applies, forge_p1 for the
		// first step through forge_p5 for the fifth. The stored index chooses which attribute
		// receives it.
		for(int i = 0; i < weapon.reform.Count; ++i) {
			int index = weapon.reform[i];
			int basicAttrType = idxToBasicAttrList[index];
			if(!tmpForgeAttr.ContainsKey(basicAttrType))
				tmpForgeAttr[basicAttrType] = 0;
			// Several steps aimed at the same attribute add up; for example reform [0, 0, 2] gives
			// attribute 1 forge_p1 + forge_p2 and attribute 3 forge_p3.
			tmpForgeAttr[basicAttrType] += forgeValueList[i];
		}
		foreach(var kv in tmpForgeAttr) {
			// Forge values are per mille. A total of 150 on a basic value of 200 gives floor(200 *
			// 0.15) = 30, and fractions are always rounded down.
			retForgeAttr[kv.Key] = Mathf.FloorToInt(basicAttr[kv.Key] * (kv.Value / 1000.0f));
		}
		return retForgeAttr;
	}

	/// <summary>
	/// 获取武器附魔属性
	/// </summary>
	/// <returns>The weapon enchant attr.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public Dictionary<int, int> GetWeaponEnchantAttr(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return GetWeaponEnchantAttr(weapon);
	}

	/// <summary>
	/// 获取武器附魔属性
	/// </summary>
	/// <returns>The weapon enchant attr.</returns>
	/// <param name="weapon">Weapon.</param>
	public Dictionary<int, int> GetWeaponEnchantAttr(WeaponObject weapon) {
		Dictionary<int, int> retEnchantAttr = new Dictionary<int, int>();
		if (weapon == null) {
			return retEnchantAttr;
		}

		// Each enchant is a type and value pair; enchants of the same type are summed.
		for (int i = 0; i < weapon.enchant.Count; ++i) {
			if (!retEnchantAttr.ContainsKey(weapon.enchant[i].type))
				retEnchantAttr[weapon.enchant[i].type] = 0;
			retEnchantAttr[weapon.enchant[i].type] += weapon.enchant[i].value;
		}

		return retEnchantAttr;
	}

	/// <summary>
	/// 获取武器突破所有等级
	/// </summary>
	/// <returns>The weapon reform all level.</returns>
	public int[] GetWeaponReformAllLevel() {
		// Returns the five reform level thresholds in step order.
		int lv1 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.REFORM_LIMIT_01);
		int lv2 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.REFORM_LIMIT_02);
		int lv3 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.REFORM_LIMIT_03);
		int lv4 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.REFORM_LIMIT_04);
		int lv5 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.REFORM_LIMIT_05);

		var lvList = new List<int>() {
			lv1, lv2, lv3, lv4, lv5
		};
		return lvList.ToArray();
	}

	/// <summary>
	/// 获取武器突破当前等级
	/// </summary>
	/// <returns>The current weapon can reform level.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public int GetCurWeaponCanReformLevel(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);

		// Returns the index of the first threshold above the weapon's level, which is how many
		// reform steps its level allows. With thresholds [10, 20, 30, 40, 50] and level 25 the
		// result is 2, and at level 50 or more it is 5.
		int[] reformLvs = GetWeaponReformAllLevel();

		for (int i = 0; i < reformLvs.Length; ++i) {
			if(weapon.lv < reformLvs[i]) {
				return i;
			}
		}
		return reformLvs.Length;
	}

	/// <summary>
	/// 获取武器附魔所有等级
	/// </summary>
	/// <returns>The weapon enchant all level.</returns>
	public int[] GetWeaponEnchantAllLevel() {
		int lv1 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_01);
		int lv2 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_02);
		int lv3 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_03);
		var lvList = new List<int>() {
			lv1, lv2, lv3
		};
		return lvList.ToArray();
	}

	/// <summary>
	/// 获取当前武器的附魔可到的等级
	/// </summary>
	/// <returns>The current weapon can enchant level.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public int GetCurWeaponCanEnchantLevel(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		int lv1 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_01);
		int lv2 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_02);
		int lv3 = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.ENCHANT_LIMIT_03);
		// Works like the reform version over the three enchant thresholds, returning 0 to 3.
		int[] enchantLvs = GetWeaponEnchantAllLevel();

		for (int i = 0; i < enchantLvs.Length; ++i) {
			if(weapon.lv < enchantLvs[i]) {
				return i;
			}
		}
		return enchantLvs.Length;
	}

	/// <summary>
	/// 获取当前武器突破等级
	/// </summary>
	/// <returns>The current weapon reform level.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public int GetCurWeaponReformLevel(string uuid, int unitid = -1) {
		// The current reform level is simply how many reform steps the weapon has.
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return weapon.reform.Count;
	}

	/// <summary>
	/// 获取当前武器附魔等级
	/// </summary>
	/// <returns>The current weapon enchant level.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public int GetCurWeaponEnchantLevel(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return weapon.enchant.Count;
	}

	/// <summary>
	/// 武器操作（武器突破，附魔，出售，装备）需通过API才能操作；
	/// </summary>
	/// <returns>The weapon.</returns>
	/// <param name="uuid">UUID.</param>
	public WeaponObject GetWeapon(string uuid) {
		// Searches the inventory only; equipped weapons are found through GetEquipment.
		System.Predicate<WeaponObject> pd = (WeaponObject w) => {
			return w.uuid == uuid;
		};
		if(ClientData.instance.UserData.weapons == null) {
			return null;
		}
		return ClientData.instance.UserData.weapons.Find(pd);
	}

	/// <summary>
	/// 获取武器装备
	/// </summary>
	/// <returns>The equipment.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	public WeaponObject GetEquipment(string uuid, int unitID) {
		// Searches only the slot list of the given unit; a missing user, dictionary or unit entry
		// returns null.
		System.Predicate<WeaponObject> pd = (WeaponObject w) => {
			return w.uuid == uuid;
		};
		if(ClientData.instance.UserData == null)
			return null;

        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
		if(equipments == null) {
			return null;
		}
		string unitKey = unitID.ToString();
		WeaponObject weapon = null;
		// Unit keys are decimal strings of the unit ID.
		if(equipments.ContainsKey(unitKey)) {
			weapon = equipments[unitKey].Find(pd);
		}
		return weapon;
	}

	/// <summary>
	/// 获取武器的模型名称
	/// </summary>
	/// <returns>The weapon model name.</returns>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	public WeapenModelName GetWeaponModelName(string uuid, int unitid = -1) {
		WeaponObject weapon = (unitid > -1) ? GetEquipment(uuid, unitid) : GetWeapon(uuid);
		return GetWeaponModelName(weapon);
	}

	/// <summary>
	/// 获取武器的模型名称
	/// </summary>
	/// <returns>The weapon model name.</returns>
	/// <param name="weapon">Weapon.</param>
	public WeapenModelName GetWeaponModelName(WeaponObject weapon) {
		// Missing design data gives a default WeapenModelName with its fields unset by this
		// method.
		WeapenModelName retObject = new WeapenModelName();
		WeaponDesignData data = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		// 沒有屬性數據
		if(data == null)
			return retObject;

		WeaponType wType = (WeaponType)data.type;
		// Special weapons use the shared SPName for both models instead of per-weapon model names.
		if(wType == WeaponType.Special) {
			retObject.mainMoedl = WeapenModelName.SPName;
			retObject.subModel = WeapenModelName.SPName;
			return retObject;
		}

		retObject.mainMoedl = ClientData.instance.weaponDesignTable.GetMainModelName(weapon.id);
		retObject.subModel = ClientData.instance.weaponDesignTable.GetSubModelName(weapon.id);
		return retObject;
	}

	/// <summary>
	/// 武器stage类型，排序
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="weapons">Weapons.</param>
	private void SortWeapons(WeaponListSortType type, ref List<WeaponObject> weapons) {
		// NONE and Seniority leave the list in the order it was collected, which for inventory
		// lists is storage order.
		if(type == WeaponListSortType.NONE || type == WeaponListSortType.Seniority) {
			return;
		}

		// The sort is in place and not stable, so weapons that compare equal may change relative
		// order.
		weapons.Sort(delegate(WeaponObject w1, WeaponObject w2) {
			switch (type) {
			case WeaponListSortType.ID:
				return w1.id.CompareTo(w2.id);
			case WeaponListSortType.Level:
				// ID and WeaponType sort ascending, while Level and Rare sort descending so the
				// highest come first.
				return w2.lv.CompareTo(w1.lv);
			case WeaponListSortType.Rare:
				WeaponDesignData weapon1 = ClientData.instance.weaponDesignTable.GetWeaponDesignData(w1.id);
				WeaponDesignData weapon2 = ClientData.instance.weaponDesignTable.GetWeaponDesignData(w2.id);
				// Weapons without design data compare as equal to anything under Rare and
				// WeaponType.
				if(weapon1 == null || weapon2 == null) {
					return 0;
				}
				return weapon2.rare.CompareTo(weapon1.rare);
			case WeaponListSortType.WeaponType:
				WeaponDesignData wd1 = ClientData.instance.weaponDesignTable.GetWeaponDesignData(w1.id);
				WeaponDesignData wd2 = ClientData.instance.weaponDesignTable.GetWeaponDesignData(w2.id);
				if(wd1 == null || wd2 == null) {
					return 0;
				}
				return wd1.type.CompareTo(wd2.type);
			}
			return 0;
        });
    }

	/// <summary>
	/// 设置武器
	/// </summary>
	/// <param name="weapon">Weapon.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitid">Unitid.</param>
	private void SetWeapon(WeaponObject weapon, string uuid, int unitid = -1) {
		// Writes a weapon back by uuid, or removes it when weapon is null, wherever it currently
		// lives.
		System.Predicate<WeaponObject> pd = (WeaponObject w) => {
			return w.uuid == uuid;
		};
		WeaponObject retObj = null;
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
		// With a unit ID whose slot list exists, the change goes to that unit's equipment by uuid.
		if(unitid >= 0 && equipments.ContainsKey(unitid.ToString())) { // 傳入unitid
			SetEquipment(weapon, uuid, unitid);
			return;
		} else {// 不傳入unitid
			// Otherwise the inventory is tried first: a match is replaced at the same index, or
			// removed when weapon is null.
			retObj = ClientData.instance.UserData.weapons.Find(pd);
			if(retObj != null) { // 武器使用
				int index = ClientData.instance.UserData.weapons.IndexOf(retObj);
				// Replacing at the found index keeps the inventory order, which the Seniority sort
				// relies on.
				if(weapon != null) {
					ClientData.instance.UserData.weapons[index] = weapon;
				} else {
					ClientData.instance.UserData.weapons.RemoveAt(index);
				}
				return;
			} else { // 有可能是装备上的武器 未传unitid；查询后得到指定的unitid，执行设置
                int retUnitid = unitid;
                // A weapon that is in no inventory slot may be equipped; the first unit whose
                // slots hold the uuid becomes the target.
                foreach(var kv in equipments) {
					retObj = kv.Value.Find(pd);
					if(retObj != null) {
						retUnitid = System.Convert.ToInt32(kv.Key);
						break;
					}
				}
				// If the uuid is nowhere and no unit ID was given, nothing changes.
				if(retUnitid >= 0) {
					SetEquipment(weapon, uuid, retUnitid);
					return;
				}
			}
		}
	}

	/// <summary>
	/// 设置装备
	/// </summary>
	/// <param name="newWeapon">New weapon.</param>
	/// <param name="oriUuid">Ori uuid.</param>
	/// <param name="unitid">Unitid.</param>
	private void SetEquipment(WeaponObject newWeapon, string oriUuid, int unitid) {
		// Replaces the weapon with uuid oriUuid in one unit's slots, keeping its position; an
		// unknown unit or uuid changes nothing.
		System.Predicate<WeaponObject> pd = (WeaponObject w) => {
			return w.uuid == oriUuid;
		};
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        string key = unitid.ToString();
        if(!equipments.ContainsKey(key)) {
            return;
        }
        // The unit's selected weapon (UnitObject.weapon) is a uuid. It is moved to the new
        // weapon's uuid when the replaced weapon was the selected one, so the selection follows
        // the replacement.
        WeaponObject retObj = equipments[key].Find(pd);
        if(retObj != null) {
            UnitObject unitObj = ClientData.instance.GetUnit(unitid);
            // This compare keeps the selection pointing at a weapon that is still equipped.
            if(retObj.uuid == unitObj.weapon) {
                unitObj.weapon = newWeapon.uuid;
            }
            int index = equipments[key].IndexOf(retObj);
            ClientData.instance.UserData.equipments[key][index] = newWeapon;
        }
    }

	/// <summary>
	/// 设置装备
	/// </summary>
	/// <param name="weapon">Weapon.</param>
	/// <param name="unitid">Unitid.</param>
	/// <param name="idx">Index.</param>
	private void SetEquipment(WeaponObject weapon, int unitid, int idx) {
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        // Writes by slot index, creating the unit's slot list on first use.
        string key = unitid.ToString();
		if(!equipments.ContainsKey(key)) {
			equipments[key] = new List<WeaponObject>();
		}
        // An existing slot is replaced, keeping the unit's selected uuid in step, or removed when
        // weapon is null. Removal shifts later slots down by one.
        if(equipments[key].Count > idx) {
			if(weapon != null) {
				WeaponObject tmpwa = ClientData.instance.UserData.equipments[key][idx];
				UnitObject unitObj = ClientData.instance.GetUnit(unitid);
				if(tmpwa.uuid == unitObj.weapon) {
					unitObj.weapon = weapon.uuid;
				}
				ClientData.instance.UserData.equipments[key][idx] = weapon;
			} else {
				ClientData.instance.UserData.equipments[key].RemoveAt(idx);
			}
		} else {
			// An index at or beyond the end appends, so the weapon lands in the next free slot
			// whatever idx was.
			ClientData.instance.UserData.equipments[key].Add(weapon);
		}
	}

	/// <summary>
	/// 设置资源量
	/// </summary>
	/// <param name="json">JSON.</param>
	private void SetCostValue(string json) {
        // The reply maps a resource kind to its amount; the values are written as given, not added
        // to the current amounts.
        Dictionary<string, JsonData> jsonData = JsonMapper.ToObject<Dictionary<string, JsonData>>(json);
		foreach(KeyValuePair<string, JsonData> kv in jsonData) {
			// "item" and "skill" carry lists of id and num pairs, each written under its own id.
			if(kv.Key == "item" || kv.Key == "skill") {
				List<ObjectContainer> containers = JsonMapper.ToObject<List<ObjectContainer>>(kv.Value.ToJson());
				for(int i = 0; i < containers.Count; ++i) {
					ClientData.instance.SetAnyNum(kv.Key, containers[i].id, containers[i].num);
				}
			} else {
				// Every other key holds a single number stored under id 0; for example "gem": 120
				// sets gems to 120.
				ClientData.instance.SetAnyNum(kv.Key, 0, System.Convert.ToInt32(kv.Value.ToString()));
			}
		}
	}

	/// <summary>
	/// 武器突破
	/// </summary>
	/// <returns><c>true</c>, if weapon request was reformed, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="reformIdx">Reform index.</param>
	/// <param name="attrIdx">Attribute index.</param>
	/// <param name="unitID">Unit I.</param>
	public IEnumerator ReformWeaponRequest(WeaponResponseObject wro, string uuid, int reformIdx, int attrIdx, int unitID = -1) {
		// The flow is local checks, then the server call, then applying the reply; each failed
		// check ends the coroutine after reporting its error code.
		WeaponObject weapon = (unitID > -1) ? GetEquipment(uuid, unitID) : GetWeapon(uuid);
		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有該武器
			yield break;
		}

		// This equals reform.Count. An index past the end is pulled back to the next free step, so
		// a request for step 4 on a weapon with 1 step becomes step 1.
		int lastIdx = (weapon.reform.Count != 0) ? weapon.reform.Count  : 0;
		if(reformIdx > lastIdx) {
			reformIdx = lastIdx;
		}

		// validation
		List<int> idxToBasicAttrList = ClientData.instance.weaponDesignTable.GetIdxToBasicAttrList(weapon.id);
		if(attrIdx >= idxToBasicAttrList.Count) {
			wro.Done(WeaponErrorCode.BasicAttrIdxWrong); // attrIdx超出指定范围
			yield break;
		}
		// 检查是否可以添加该次突破
		if(!CheckWeaponCanReform(weapon, reformIdx)) {
			wro.Done(WeaponErrorCode.CantReformWeapon); // Forge Limit
			yield break;
		}
		// Each reform step of each weapon has its own cost row; a missing row (0 or less) is
		// reported as an unknown error.
		int costID = ClientData.instance.weaponDesignTable.GetForgeCost(weapon.id, reformIdx);
		if(costID <= 0) {
			wro.Done(WeaponErrorCode.UnkownError); // server error
			yield break;
		}
		List<WeaponCostDesignTable.CostData> mainCostDataList = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);
		List<WeaponCostDesignTable.CostData> subCostDataList = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID);

		// The main cost is tried first. If it is not affordable, the sub cost scaled to the main
		// shortfall must be. The server is only called when one of them passes.
		bool canCost = CheckWeaponCostEnough(mainCostDataList);
		if(!canCost) {
			List<WeaponCostDesignTable.CostData> subRealCostDataList = GetHandledSubCostData(mainCostDataList, subCostDataList);
			canCost = CheckWeaponCostEnough(subRealCostDataList);
		}
		if(!canCost) {
			wro.Done(WeaponErrorCode.CostNotEnough); // 材料不足
			yield break;
		}

		// unitID is sent as given, including -1 for an inventory weapon.
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("reformIdx", reformIdx);
		param.Add("attrIdx", attrIdx);
		param.Add("unitID", unitID);

		ServerResponseObject sro = new ServerResponseObject();
		// The coroutine waits here until the server has answered and filled sro.
		yield return ServerUtil.RESTCall("ReformWeapon", param, sro);

		if(!sro.IsFailed) {
			// The reply's idx holds the step index and attribute index the server applied, which
			// are used instead of the requested ones.
			JsonData jsonData = JsonMapper.ToObject(sro.Result);
			int[] idxArrary = JsonMapper.ToObject<int[]>(jsonData["idx"].ToJson());
			int serverReformIdx = idxArrary[0];
			int serverAttrIdx = idxArrary[1];
			SetCostValue(jsonData["cost"].ToJson());
			// An existing step is overwritten in place; a new step is appended.
			if(weapon.reform.Count > serverReformIdx) {
				weapon.reform[serverReformIdx] = serverAttrIdx;
			} else {
				weapon.reform.Add(serverAttrIdx);
			}
			// Writes the weapon back to the inventory or equipment slot it came from; the server's
			// attribute index is returned to the caller.
			SetWeapon(weapon, uuid, unitID);
			wro.Done(0, serverAttrIdx);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 武器附魔
	/// </summary>
	/// <returns><c>true</c>, if weapon request was enchanted, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="enchantIdx">Enchant index.</param>
	/// <param name="unitID">Unit I.</param>
	public IEnumerator EnchantWeaponRequest(WeaponResponseObject wro, string uuid, int enchantIdx, int unitID = -1) {
		WeaponObject weapon = (unitID > -1) ? GetEquipment(uuid, unitID) : GetWeapon(uuid);
		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有该武器
			yield break;
		}

		// This equals enchant.Count. A slot index past the end is pulled back to the next free
		// slot.
		int lastIdx = (weapon.enchant.Count > 0) ? weapon.enchant.Count : 0;
		if(enchantIdx > lastIdx) {
			enchantIdx = lastIdx;
		}

		// validation
		if(!CheckWeaponCanEnchant(weapon, enchantIdx)) {
			wro.Done(WeaponErrorCode.CantEnchantWeapon); // Enchant Limit
			yield break;
		}

		// The enchant cost row comes from the weapon design's replace_cost; a missing design or a
		// cost of 0 or less is an unknown error.
		WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weapon.id);
		if(weaponData == null) {
			wro.Done(WeaponErrorCode.UnkownError); // server error
			yield break;
		}
		if(weaponData.replace_cost <= 0) {
			wro.Done(WeaponErrorCode.UnkownError); // server error
			yield break;
		}
		List<WeaponCostDesignTable.CostData> mainCostDataList = ClientData.instance.weaponCostDesignTable.GetMainCostData(weaponData.replace_cost);
		List<WeaponCostDesignTable.CostData> subCostDataList = ClientData.instance.weaponCostDesignTable.GetSubCostData(weaponData.replace_cost);

		bool canCost = CheckWeaponCostEnough(mainCostDataList);
		if(!canCost) {
			List<WeaponCostDesignTable.CostData> subRealCostDataList = GetHandledSubCostData(mainCostDataList, subCostDataList);
			canCost = CheckWeaponCostEnough(subRealCostDataList);
		}
		if(!canCost) {
			wro.Done(WeaponErrorCode.CostNotEnough); // 材料不足
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("enchantIdx", enchantIdx);
		param.Add("unitID", unitID);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("EnchantWeapon", param, sro);

		if(!sro.IsFailed) {
			// json data S
			JsonData jsonData = JsonMapper.ToObject(sro.Result);
			// The server returns the slot it filled and the new enchant.
			int serverEnchantIdx = System.Convert.ToInt32(jsonData["idx"].ToString());
			EnchantData eData = JsonMapper.ToObject<EnchantData>(jsonData["enchant"].ToJson());
			// When a new slot is appended, the reported old enchant is an empty EnchantData; when
			// a slot is replaced it is the previous enchant.
			EnchantData oldEDate = new EnchantData();
			SetCostValue(jsonData["cost"].ToJson());
			// Resources are updated before the enchant list, and the weapon is written back after
			// both.
			if(weapon.enchant.Count <= serverEnchantIdx) {
				weapon.enchant.Add(eData);
			} else {
				oldEDate = weapon.enchant[serverEnchantIdx];
				weapon.enchant[serverEnchantIdx] = eData;
			}
			SetWeapon(weapon, uuid, unitID);
			// json data E

			wro.Done(0, eData, oldEDate);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 出售武器
	/// </summary>
	/// <returns><c>true</c>, if weapon request was sold, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuidList">Uuid list.</param>
	public IEnumerator SellWeaponRequest(WeaponResponseObject wro, List<string> uuidList) {
		// validation
		for(int i = 0; i < uuidList.Count; ++i) {
			// Every uuid must be an unlocked inventory weapon. The first failure reports that uuid
			// and nothing is sent.
			string uuid = uuidList[i];
			WeaponObject weapon = GetWeapon(uuid);
			if(weapon == null) {
				wro.Done(WeaponErrorCode.UuidDontHaveWeapon, new object[] { uuid }); // 未持有该武器
				yield break;
			}
			if(weapon.locked) {
				wro.Done(WeaponErrorCode.WeaponIsLock, new object[] { uuid });
				yield break;
			}
		}

		// The whole list goes in one request.
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("uuidList", uuidList);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("SellWeapon", param, sro);

		if(!sro.IsFailed) {
            Dictionary<string, JsonData> jsonData = JsonMapper.ToObject<Dictionary<string, JsonData>>(sro.Result);
			// A reply without price reports 0.
			int money = jsonData.ContainsKey("price") ? System.Convert.ToInt32(jsonData["price"].ToString()) : 0;


			// Weapons the server reports as deleted are removed from the inventory even if the
			// reply also carries an error code.
			List<string> deleteUIDs = JsonMapper.ToObject<List<string>>(jsonData["deleteUID"].ToJson());
			for(int i = 0; i < deleteUIDs.Count; ++i) {
				string uuid = deleteUIDs[i];
				SetWeapon(null, uuid);
			}

			// A nonzero error with wrongUID reports which weapon the server refused.
			int errorCode = System.Convert.ToInt32(jsonData["error"].ToString());
			string wrongUID = jsonData["wrongUID"].ToString();


			string rewardMsg = string.Empty;
			// Each reward entry maps a resource kind to [id, new total]; for example an entry [3,
			// 130] under "item" refers to item 3 with a total of 130.
			Dictionary<string, int[]> reward = JsonMapper.ToObject<Dictionary<string, int[]>>(jsonData["reward"].ToJson());
			foreach(var data in reward) {
				string receiveObjName = string.Empty;
				// Item and skill captions are keyed per id, so the id is appended to the caption
				// key.
				if(data.Key == "item" || data.Key == "skill") {
					receiveObjName = ClientData.GetCaptionKeyByType(data.Key) + "_" + data.Value[0];
				} else {
					receiveObjName = ClientData.GetCaptionKeyByType(data.Key);
				}

				// 资源量
				if(rewardMsg == string.Empty) {
					// The first entry is preceded by a space and later ones by a comma and space.
					rewardMsg += " ";
				} else {
					rewardMsg += ", ";
				}
				// The gain is the new total minus the current local amount. It must be read before
				// SetAnyNum stores the total: with 100 held and a total of 130 it shows x30, but
				// after the store it would show x0.
				rewardMsg += (Caption.Get(receiveObjName) + "x" + (data.Value[1] - ClientData.instance.GetAnyNum(data.Key, data.Value[0])));
				ClientData.instance.SetAnyNum(data.Key, data.Value[0], data.Value[1]);
			}

			// A full sale returns the price and shows the reward message; a partial failure shows
			// the error code instead.
			if(errorCode == 0) { // 正常出售
				wro.Done(0, new object[] { money });
				BaseLobbyMode.instance.OpenMsg(Caption.Get("WeaponDismissTitle"), string.Format(Caption.Get("GetDismissWeaponReward"), rewardMsg), null);
			} else {
				wro.Done(errorCode, new object[] { wrongUID });
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"), errorCode.ToString(), null);
			}



		} else {
			wro.Done(sro.Result);
		}
	}

	/// <summary>
	/// 武器装备
	/// </summary>
	/// <returns><c>true</c>, if weapon request was equiped, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	/// <param name="slotIdx">Slot index.</param>
	public IEnumerator EquipWeaponRequest(WeaponResponseObject wro, string uuid, int unitID, int slotIdx) {
		// validation
		WeaponObject weapon = GetWeapon(uuid);
		// The weapon to equip must be in the inventory; an already equipped weapon is not found
		// here.
		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有该武器
			yield break;
		}

		// 武器类型装备条件
		if(!CheckUnitCanEquipWeapon(unitID, uuid)) {
			wro.Done(WeaponErrorCode.UnitCantEquip); // Cannot equip this weapon
			yield break;
		}

		// The slot index is clamped to the unit's current slot count, so a request can only
		// replace an existing slot or append one.
		int equipmentsNum = (ClientData.instance.UserData.equipments.ContainsKey(unitID.ToString()) ? ClientData.instance.UserData.equipments[unitID.ToString()].Count : 0);
		if(slotIdx > equipmentsNum) {
			slotIdx = equipmentsNum;
		}

		// validation
		int equipSlotsLimit = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.EQUIP_SLOT);
		// After clamping, the index must stay below the equip slot constant. With a limit of 3 and
		// 3 weapons equipped, any index from 3 up is rejected.
		if(slotIdx >= equipSlotsLimit) {
			wro.Done(WeaponErrorCode.UnitCantEquip); // Cannot equip this weapon 
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("unitID", unitID);
		param.Add("slotIdx", slotIdx);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("EquipWeapon", param, sro);

		if(!sro.IsFailed) {
			// The weapon is read again from the inventory after the server call returns.
			weapon = GetWeapon(uuid);
			SetWeapon(null, uuid);
			// The weapon leaves the inventory, and any weapon in the target slot goes back to the
			// inventory before the slot is overwritten. This keeps each weapon in exactly one
			// place.
			List<WeaponObject> unitSlots = GetUnitEquipments(unitID);
			if(slotIdx < unitSlots.Count && unitSlots[slotIdx] != null) {
				ClientData.instance.UserData.weapons.Add(unitSlots[slotIdx]);
			}
			// Replaces the slot, keeping the unit's selected uuid in step, or appends when the
			// slot index equals the count.
			SetEquipment(weapon, unitID, slotIdx);
			wro.Done(0, uuid, unitID);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 重置武器突破
	/// </summary>
	/// <returns><c>true</c>, if reform request was reset, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	public IEnumerator ResetReformRequest(WeaponResponseObject wro, string uuid, int unitID = -1) {
		WeaponObject weapon = (unitID > -1) ? GetEquipment(uuid, unitID) : GetWeapon(uuid);
		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有该武器
			yield break;
		}
		// validation
		if(weapon.reform.Count == 0) {
			wro.Done(WeaponErrorCode.NotNeedResetReform); // 该武器无可重置的属性
			yield break;
		}
		// The reset cost row is a single design constant shared by all weapons.
		int costID = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.RESET_REFORM_COST);
		if(costID <= 0) {
			wro.Done(WeaponErrorCode.UnkownError); // server error
			yield break;
		}
		List<WeaponCostDesignTable.CostData> mainCostDataList = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);
		List<WeaponCostDesignTable.CostData> subCostDataList = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID);

		bool canCost = CheckWeaponCostEnough(mainCostDataList);
		if(!canCost) {
			List<WeaponCostDesignTable.CostData> subRealCostDataList = GetHandledSubCostData(mainCostDataList, subCostDataList);
			canCost = CheckWeaponCostEnough(subRealCostDataList);
		}
		if(!canCost) {
			wro.Done(WeaponErrorCode.CostNotEnough); // 材料不足
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("unitID", unitID);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("ResetReform", param, sro);

		if(!sro.IsFailed) {
			JsonData jsonData = JsonMapper.ToObject(sro.Result);
			// The weapon is looked up again by the uuid the server returns and its reform list is
			// emptied, which drops all forge bonuses.
			string serUuid = jsonData["uid"].ToString();
			SetCostValue(jsonData["cost"].ToJson());
			// unitID again decides between equipment and inventory, both for the lookup and for
			// the write-back below.
			weapon = (unitID > -1) ? GetEquipment(serUuid, unitID) : GetWeapon(serUuid);
			weapon.reform.Clear();
			if(unitID > -1) {
				SetEquipment(weapon, serUuid, unitID);
			} else {
				SetWeapon(weapon, serUuid);
			}
			wro.Done(0, uuid, unitID);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 扩充武器栏
	/// </summary>
	/// <returns><c>true</c>, if slots request was expanded, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	public IEnumerator ExpandSlotsRequest(WeaponResponseObject wro) {
		// validation
		int amount = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.EXPAND_SLOT_GEM);
		// The expansion price in gems comes from a constant; a price of 0 or less is an unknown
		// error.
		if(amount <= 0) {
			wro.Done(WeaponErrorCode.UnkownError); // server error
			yield break;
		}
		if(ClientData.instance.UserData.gem < amount) {
			wro.Done(WeaponErrorCode.CostNotEnough); // 材料不足
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("ExpandSlots", param, sro);

		if(!sro.IsFailed) {
			JsonData jsonData = JsonMapper.ToObject(sro.Result);
			// The server returns the new number of extra slots and the gem total, and both are
			// stored as given.
			int serverSlots = System.Convert.ToInt32(jsonData["slot"].ToString());
			int gem = System.Convert.ToInt32(jsonData["gem"].ToString());
			ClientData.instance.SetAnyNum("gem", 0, gem); // 用戶資源量
			// GetWeaponLimit adds this to the base slot constant.
			ClientData.instance.UserData.weaponSlotsLimit = serverSlots; // 武器欄位計算用
			wro.Done(0);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 选择装备中的武器
	/// </summary>
	/// <returns>The select eqeupment request.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="unitID">Unit I.</param>
	public IEnumerator UnitSelectEqeupmentRequest(WeaponResponseObject wro, string uuid, int unitID) {
		//     unitid, weapons
        Dictionary<string, List<WeaponObject>> equipments = ClientData.instance.UserData.equipments;
        // Only a weapon already equipped on this unit can become its selected weapon.
        if(!equipments.ContainsKey(unitID.ToString())) {
            wro.Done(WeaponErrorCode.UnitDontHaveEquipment); // 没有该装备
            yield break;
        }
        WeaponObject weapon = equipments[unitID.ToString()].Find(w => w.uuid == uuid);
        if(weapon == null) {
            wro.Done(WeaponErrorCode.UnitDontHaveEquipment); // 没有该装备
            yield break;
        }

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("weaponUID", uuid);
        param.Add("unitID", unitID);

        ServerResponseObject sro = new ServerResponseObject();
        yield return ServerUtil.RESTCall("SelectWeapon", param, sro);
        if(!sro.IsFailed) {
            // The selection is the unit's weapon uuid, which SetEquipment keeps in step when that
            // slot is later replaced.
            ClientData.instance.GetUnit(unitID).weapon = uuid;
            wro.Done(0);
        } else {
            string errorCode = sro.Result;
            wro.Done(errorCode);
        }
    }

	/// <summary>
	/// 武器附魔撤销
	/// </summary>
	/// <returns><c>true</c>, if enchant was reverted, <c>false</c> otherwise.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="revert">If set to <c>true</c> revert.</param>
	/// <param name="unitID">Unit I.</param>
	public IEnumerator RevertEnchant(WeaponResponseObject wro, string uuid, bool revert, int unitID = -1) {
		// Nothing but existence is checked locally; the revert flag goes to the server unchanged.
		WeaponObject weapon = (unitID > -1) ? GetEquipment(uuid, unitID) : GetWeapon(uuid);

		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有该武器
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("unitID", unitID);
		param.Add("revert", revert);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("RevertEnchant", param, sro);

		if(!sro.IsFailed) {
			// The enchant list is only touched when the reply has both idx and enchant.
			Dictionary<string, JsonData> jsonData = JsonMapper.ToObject<Dictionary<string, JsonData>>(sro.Result);
			if(jsonData.ContainsKey("idx") && jsonData.ContainsKey("enchant")) {
				int serverEnchantIdx = System.Convert.ToInt32(jsonData["idx"].ToString());
				EnchantData eData = JsonMapper.ToObject<EnchantData>(jsonData["enchant"].ToJson());
				// An index past the end appends the returned enchant; an existing slot is either
				// cleared or overwritten below.
				if(weapon.enchant.Count <= serverEnchantIdx) {
					weapon.enchant.Add(eData);
				} else if(eData.type == 0) {
					// An empty EnchantData: the slot had no enchant, so it is empty again.
					weapon.enchant.RemoveAt(serverEnchantIdx);
				} else {
					weapon.enchant[serverEnchantIdx] = eData;
				}
			}
			// The weapon is written back and success is reported even when the reply had no
			// enchant data.
			SetWeapon(weapon, uuid, unitID);
			wro.Done(0);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 锁定武器
	/// </summary>
	/// <returns>The weapon.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuid">UUID.</param>
	/// <param name="dolock">If set to <c>true</c> lock.</param>
	public IEnumerator LockWeapon(WeaponResponseObject wro, string uuid, bool dolock) {
		// validation
		WeaponObject weapon = GetWeapon(uuid);
		if(weapon == null) {
			wro.Done(WeaponErrorCode.UuidDontHaveWeapon); // 未持有该武器
			yield break;
		}

		// Asking for the state the weapon already has is rejected without a server call.
		if(weapon.locked == dolock) {
			wro.Done(WeaponErrorCode.WeaponLockStateSamewithDoLock); // Server 己处于已锁定/未锁定状态
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUID", uuid);
		param.Add("lock", dolock);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("LockWeapon", param, sro);

		if(!sro.IsFailed) {
			// The local flag changes only after the server accepts, then the weapon is written
			// back to the inventory.
			weapon.locked = dolock;
			SetWeapon(weapon, uuid);
			wro.Done(0);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}

	/// <summary>
	/// 锁定多个武器
	/// </summary>
	/// <returns>The weapons.</returns>
	/// <param name="wro">Wro.</param>
	/// <param name="uuids">Uuids.</param>
	/// <param name="dolock">If set to <c>true</c> dolock.</param>
	public IEnumerator LockWeapons(WeaponResponseObject wro, List<string> uuids, bool dolock) {
		List<string> tmpUuids = new List<string>();
		// Only weapons whose lock state would actually change are sent.
		for (int i = 0; i < uuids.Count; i++) {
			string uuid = uuids[i];
			WeaponObject weapon = GetWeapon(uuid);
			if(weapon.locked != dolock) {
				tmpUuids.Add(uuid);
			}
		}
		uuids = tmpUuids;
		// When every weapon already has the requested state, success is reported without a server
		// call.
		if(uuids.Count < 1) {
			wro.Done(0);
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("weaponUIDs", uuids);
		param.Add("lock", dolock);

		ServerResponseObject sro = new ServerResponseObject();
		yield return ServerUtil.RESTCall("LockWeapons", param, sro);

		// After success each sent weapon is looked up again in the inventory, updated and written
		// back.
		if(!sro.IsFailed) {
			for (int i = 0; i < uuids.Count; i++) {
				string uuid = uuids[i];
				WeaponObject weapon = GetWeapon(uuid);
				weapon.locked = dolock;
				SetWeapon(weapon, uuid);
			}
			wro.Done(0);
		} else {
			string errorCode = sro.Result;
			wro.Done(errorCode);
		}
	}
}
