/*
 * Parses a JSON array of weapon cost rows into a dictionary keyed by id and turns a row into
 * CostData lists. Main costs come from up to three type, item and amount triples, and any triple
 * whose type is "0" is skipped. Sub costs are always three "gem" entries with item id 0 and
 * amounts gem_1 to gem_3. ParseDesignData or DoParseDesignData must run before any lookup, because
 * the dictionary is created there.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 武器重組的資料
/// </summary>
public class WeaponCostDesignData {
    public int id              { get; set; }
    public int gem_1           { get; set; }
    public int gem_2           { get; set; }
    public int gem_3           { get; set; }

    public string type_1       { get; set; }
    public int item_1          { get; set; }
    public int num_1           { get; set; }

    public string type_2       { get; set; }
    public int item_2          { get; set; }
    public int num_2           { get; set; }

    public string type_3       { get; set; }
    public int item_3          { get; set; }
    public int num_3           { get; set; }
}

public class WeaponCostDesignTable {
    /// <summary>
    /// Null until DoParseDesignData runs, so lookups before parsing throw.
    /// </summary>
    private Dictionary<int, WeaponCostDesignData> datas;

    public WeaponCostDesignTable() {
    }

    public static WeaponCostDesignTable ParseDesignData(string json) {
        WeaponCostDesignTable handle = new WeaponCostDesignTable();
        handle.DoParseDesignData(json);
        return handle;
    }

    /// <summary>
    /// Each call replaces the whole table. With duplicate ids, the later row wins, and a null parse
    /// result leaves the table empty.
    /// </summary>
    public void DoParseDesignData(string json) {
        datas = new Dictionary<int, WeaponCostDesignData>();
        WeaponCostDesignData[] item = JsonMapper.ToObject<WeaponCostDesignData[]>(json);

        if (item != null) {
            for (int i = 0; i < item.Length; ++i) {
                datas[item[i].id] = item[i];
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown id, and both cost getters turn that into an empty list.
    /// </summary>
    public WeaponCostDesignData GetWeaponCostDesignData(int id) {
        return datas.ContainsKey(id) ? datas[id] : null;
    }

    /// <summary>
    /// Slots are checked in order 1, 2, 3. For example, types "item", "0" and "gold" give two
    /// entries, from slots 1 and 3. A null type does not equal "0", so that slot is kept.
    /// </summary>
    public List<CostData> GetMainCostData(int id) {
        WeaponCostDesignData data = GetWeaponCostDesignData(id);
        List<CostData> list = new List<CostData>();

        if (data != null) {
            if (data.type_1 != "0") {
                CostData costData_1 = new CostData();
                costData_1.type = data.type_1;
                costData_1.itemID = data.item_1;
                costData_1.amount = data.num_1;
                list.Add(costData_1);
            }

            if (data.type_2 != "0") {
                CostData costData_2 = new CostData();
                costData_2.type = data.type_2;
                costData_2.itemID = data.item_2;
                costData_2.amount = data.num_2;
                list.Add(costData_2);
            }

            if (data.type_3 != "0") {
                CostData costData_3 = new CostData();
                costData_3.type = data.type_3;
                costData_3.itemID = data.item_3;
                costData_3.amount = data.num_3;
                list.Add(costData_3);
            }
        }

        return list;
    }

    /// <summary>
    /// Always three entries, even when an amount is zero, in order gem_1, gem_2, gem_3.
    /// </summary>
    public List<CostData> GetSubCostData(int id) {
        WeaponCostDesignData data = GetWeaponCostDesignData(id);
        List<CostData> list = new List<CostData>();

        if (data != null) {
            CostData costData_1 = new CostData();
            CostData costData_2 = new CostData();
            CostData costData_3 = new CostData();

            costData_1.type = "gem";
            costData_2.type = "gem";
            costData_3.type = "gem";

            costData_1.itemID = 0;
            costData_2.itemID = 0;
            costData_3.itemID = 0;

            costData_1.amount = data.gem_1;
            costData_2.amount = data.gem_2;
            costData_3.amount = data.gem_3;                           

            list.Add(costData_1);
            list.Add(costData_2);
            list.Add(costData_3);     
        }

        return list;
    }

    public class CostData {
        public string type;
        public int itemID;
        public int amount;

        public CostData() {

        }
    }
}
