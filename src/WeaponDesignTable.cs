/*
 * Loads weapon design rows from a JSON array into a dictionary keyed by id and answers per-weapon
 * queries: model and icon names, the three basic attribute types, forge costs by index, the first
 * skill and a filter by type. An unknown id gives string.Empty, an empty list or -1 instead of
 * throwing. DoParseDesignData, called directly or through ParseDesignData, must run first because
 * it creates the dictionary. ToString serialises every row back to JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 武器設計表格
/// 1. 從文本內容轉化為應用資料
/// </summary>
public class WeaponDesignData {
    public int id                   { get; set; }
    public string name              { get; set; }
    public string model_main        { get; set; }
    public string model_sub         { get; set; }
    public string model_view        { get; set; }
    public string icon_atlas        { get; set; }
    public string icon              { get; set; }

    public int label                { get; set; }
    public int type                 { get; set; }
    public string type_name         { get; set; }
    public string type_desc         { get; set; }
    public int rare                 { get; set; }

    public string price_type        { get; set; }
    public int price                { get; set; }

    public int base_type_1          { get; set; }
    public int base_1               { get; set; }
    public int lv_plus_1            { get; set; }

    public int base_type_2          { get; set; }
    public int base_2               { get; set; }
    public int lv_plus_2            { get; set; }

    public int base_type_3          { get; set; }
    public int base_3               { get; set; }
    public int lv_plus_3            { get; set; }

    public string growup_type       { get; set; }

    public int forge_p1             { get; set; }
    public int forge_p2             { get; set; }
    public int forge_p3             { get; set; }
    public int forge_p4				{ get; set; }
    public int forge_p5				{ get; set; }

    public int forge_cost_1         { get; set; }
    public int forge_cost_2         { get; set; }
    public int forge_cost_3         { get; set; }
    public int forge_cost_4			{ get; set; }
    public int forge_cost_5			{ get; set; }
    public int replace_cost         { get; set; }

    public int skill_1              { get; set; }
    public int skill_2              { get; set; }
    public int skill_3              { get; set; }
    public int skill_4              { get; set; }
    public int skill_5              { get; set; }

    public List<int> equipedUnits   { get; set; }
}

public class WeaponDesignTable {
    /// <summary>
    /// Keyed by each row's id, and null until DoParseDesignData runs.
    /// </summary>
    private Dictionary<int, WeaponDesignData> datas;
    
    public WeaponDesignTable() {
    }
    
    public static WeaponDesignTable ParseDesignData(string json) {
        WeaponDesignTable handle = new WeaponDesignTable();
        handle.DoParseDesignData(json);
        return handle;
    }
    /// <summary>
    /// 显示指定类型武器列表
    /// </summary>
    /// <param name="type">武器类型。WeaponModuleTable</param>
    public List<WeaponDesignData> getWenponsByType(int type)
    {
        List<WeaponDesignData> resultList = new List<WeaponDesignData>();
        foreach (KeyValuePair<int, WeaponDesignData> pair in datas)
        {
            if (pair.Value.type == type)
            {
                resultList.Add(pair.Value);
            }
        }
        return resultList;
    }

    /// <summary>
    /// Each call replaces the table. With duplicate ids, the later row overwrites the earlier one.
    /// </summary>
    public void DoParseDesignData(string json) {
        datas = new Dictionary<int, WeaponDesignData>();
        WeaponDesignData[] item = JsonMapper.ToObject<WeaponDesignData[]>(json);

        if (item != null) {
            for (int i = 0; i < item.Length; ++i) {
                datas[item[i].id] = item[i];
            }
        }
    }

    public WeaponDesignData GetWeaponDesignData(int id) {
        return datas.ContainsKey(id) ? datas[id] : null;
    }

    /// <summary>
    /// The model and icon getters return string.Empty for an unknown id, so callers cannot tell
    /// that apart from an empty field.
    /// </summary>
    public string GetMainModelName(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        return (data != null) ? data.model_main : string.Empty;
    }

    public string GetSubModelName(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        return (data != null) ? data.model_sub : string.Empty;
    }

    public string GetModelViewName(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        return (data != null) ? data.model_view : string.Empty;
    }

    public string GetModelIcon(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        return (data != null) ? data.icon : string.Empty;
    }

    // 獲取基礎屬性的列表
    public List<int> GetIdxToBasicAttrList(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        return (data != null) ? new List<int>() { data.base_type_1, data.base_type_2, data.base_type_3 } : new List<int>();
    }

    // 獲取改造所需的花費
    public int GetForgeCost(int id, int idx) {
        WeaponDesignData data = GetWeaponDesignData(id);
        if (data == null) {
            return -1;
        }

        List<int> list = new List<int>() { data.forge_cost_1, data.forge_cost_2, data.forge_cost_3, data.forge_cost_4, data.forge_cost_5 };

        if (idx >= list.Count) {
            return -1;
        }
        return list[idx];
    }

    /// <summary>
    /// Only skill_1 is read, and -1 means the id is unknown.
    /// </summary>
    public int GetDesignDataOneSkill(int id) {
        WeaponDesignData data = GetWeaponDesignData(id);
        if (data == null) {
            return -1;
        }
        return data.skill_1;
    }

    /// <summary>
    /// Rows are joined with "\n" and no trailing newline, and an empty table gives string.Empty.
    /// </summary>
    public override string ToString() {
        string str = string.Empty;
        foreach (var pair in datas) {
            str = (str != string.Empty) ? string.Format("{0}\n{1}", str, LitJson.JsonMapper.ToJson(pair.Value)) : LitJson.JsonMapper.ToJson(pair.Value);
        }
        return str;
    }
}
