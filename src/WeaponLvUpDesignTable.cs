/*
 * Loads per-level weapon experience rows from JSON into a dictionary keyed by lv. GetNeedExp picks
 * one of the five exp columns by its growth-type name, and an unknown level or name gives 0.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 武器升級資料
/// </summary>
public class WeaponLvUpDesignData {
    public int lv                       { get; set; }
    public int combo_atk                { get; set; }
    public int exp_1                    { get; set; }
    public int exp_2                    { get; set; }
    public int exp_3                    { get; set; }
    public int exp_4                    { get; set; }
    public int exp_5                    { get; set; }
}

public class WeaponLvUpDesignTable {
    private Dictionary<int, WeaponLvUpDesignData> datas;
    private static Dictionary<string, int> asn;

    public WeaponLvUpDesignTable() {
    }

    public static WeaponLvUpDesignTable ParseDesignData(string json) {
        WeaponLvUpDesignTable handle = new WeaponLvUpDesignTable();
        handle.DoParseDesignData(json);
        return handle;
    }

    /// <summary>
    /// Must run before any lookup. With duplicate levels, the later row wins.
    /// </summary>
    public void DoParseDesignData(string json) {
        datas = new Dictionary<int, WeaponLvUpDesignData>();
        WeaponLvUpDesignData[] item = JsonMapper.ToObject<WeaponLvUpDesignData[]>(json);

        if (item != null) {
            for (int i = 0; i < item.Length; ++i) {
                datas[item[i].lv] = item[i];
            }
        }
    }

    public WeaponLvUpDesignData GetWeaponLvUpDesignData(int lv) {
        return datas.ContainsKey(lv) ? datas[lv] : null;
    }

    /// <summary>
    /// growType must exactly match "exp_1" to "exp_5", and the match is case-sensitive. For
    /// example, lv 3 with "exp_2" returns that row's exp_2, while "EXP_2" returns 0.
    /// </summary>
    public int GetNeedExp(int lv, string growType) {
        WeaponLvUpDesignData data = GetWeaponLvUpDesignData(lv);
        if (data == null) {
            return 0;
        }

        switch (growType) {
            case "exp_1"         : return data.exp_1;
            case "exp_2"         : return data.exp_2;
            case "exp_3"         : return data.exp_3;
            case "exp_4"         : return data.exp_4;
            case "exp_5"         : return data.exp_5;
            default: return 0;
        }
    }
}
