/*
 * Lazily loads zone buff definitions from "StaticData/ZoneBuff.txt" into a static list and offers
 * lookups by index. The first call to any static getter creates the list and runs InitZoneBuff.
 * That method puts a default PlaceZoneBuff at index 0 and then one copy per JSON entry in file
 * order. The lookup index is therefore the entry's 1-based position in the file, not its id field.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ZoneBuff
{
    public string name = string.Empty;

    public List<int> buffs;
    static private bool isInit;
    /// <summary>
    /// Index 0 always holds the default entry, whose buffs and name are null and whose numbers are
    /// 0 apart from id -1.
    /// </summary>
    public static List<PlaceZoneBuff> zoneBuffs = null;
    /// <summary>
    /// Like the other field getters, this one does not check bounds, so id must be between 0 and
    /// Count - 1 or the list indexer throws. GetBuffs(0) returns null from the default entry.
    /// </summary>
    public static List<int> GetBuffs(int id)
    {
        if (zoneBuffs == null)
        {
          zoneBuffs = new List<PlaceZoneBuff>();
          InitZoneBuff();
        }
        if (zoneBuffs[id] != null)
            return zoneBuffs[id].buffs;

        return null;

    }

    /// <summary>
    /// GetName(0) returns the default entry's null name, not string.Empty.
    /// </summary>
    public static string GetName(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }

        if (zoneBuffs[id] != null)
            return zoneBuffs[id].name;

        return string.Empty;
    }

    public static int GetDuring(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }
        if (zoneBuffs[id] != null)
        {
            return zoneBuffs[id].during;
        }
        return 0;
    }

    public static int GetRange(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }
        if (zoneBuffs[id] != null)
            return zoneBuffs[id].range;

        return 0;

    }

    public static int GetPattern(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }
        if (zoneBuffs[id] != null)
            return zoneBuffs[id].pattern;

        return 0;

    }

    public static int GetObjId(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }
        if (zoneBuffs[id] != null)
            return zoneBuffs[id].objId;

        return 0;
    }

    /// <summary>
    /// This is the only getter that checks bounds, and it returns null outside 0 to Count - 1.
    /// </summary>
    public static PlaceZoneBuff GetPlaceZoneBuff(int id)
    {
        if (zoneBuffs == null)
        {
            zoneBuffs = new List<PlaceZoneBuff>();
            InitZoneBuff();
        }
        if (id >= zoneBuffs.Count || id < 0)
        {return null;}

        return zoneBuffs[id];
    }

    /// <summary>
    /// For example, a file whose entries have ids 5 and 7 gives zoneBuffs[1] with id 5 and
    /// zoneBuffs[2] with id 7. Clear runs first so the placeholder ends up at index 0.
    /// </summary>
    private static void InitZoneBuff()
    {
        if (!isInit)
        {
            zoneBuffs.Clear();
            string text = AssetManager.GetInstance().LoadTXT("StaticData/ZoneBuff.txt");
            PlaceZoneBuff[] one = JsonMapper.ToObject<PlaceZoneBuff[]>(text);
            int count = one.Length;
            PlaceZoneBuff init = new PlaceZoneBuff();
            zoneBuffs.Add(init);
            for (int i = 0; i < count;i++ )
            {
                PlaceZoneBuff buff = new PlaceZoneBuff();
                buff.id = one[i].id;
                buff.name = one[i].name;
                buff.buffs = one[i].buffs;
                buff.during = one[i].during;
                buff.pattern = one[i].pattern;
                buff.range = one[i].range;
                buff.dir = one[i].dir;
                buff.objId = one[i].objId;
                zoneBuffs.Add(buff);
            }
            
        }

        // Set on every call, so the file is read at most once.
        isInit = true;
    }

}
