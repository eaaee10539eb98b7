using System.Collections.Generic;
using LitJson;

/// <summary>
/// A guild dungeon zone's design: its boss (PVE_type 2 is the extra mode), its name, banner and
/// stage (area PVE_quest_id, stage PVE_stage_id counted from 1), the item its extra reward gives,
/// and its five rewards (type "item", "skill", "unit" or "weapon" and id; id 0 for none).
/// </summary>
public class GuildDungeonDesignData {
	public int id { get; set; }
	public int PVE_type { get; set; }
	public int Boss_hp { get; set; }
	public string PVE_quest_name { get; set; }
	public string quest_pic { get; set; }
	public int item_speed { get; set; }
	public int PVE_quest_id { get; set; }
	public int PVE_stage_id { get; set; }
	public string type_reward_1 { get; set; }
	public int item_reward_1 { get; set; }
	public string type_reward_2 { get; set; }
	public int item_reward_2 { get; set; }
	public string type_reward_3 { get; set; }
	public int item_reward_3 { get; set; }
	public string type_reward_4 { get; set; }
	public int item_reward_4 { get; set; }
	public string type_reward_5 { get; set; }
	public int item_reward_5 { get; set; }
}

/// <summary>
/// The guild dungeon zones' designs (StaticData/GuildDungeon.json), by id.
/// </summary>
public class GuildDungeonDesignTable {
	private SortedDictionary<int, GuildDungeonDesignData> datas = new SortedDictionary<int, GuildDungeonDesignData>();

	public static GuildDungeonDesignTable ParseDesignData(string json) {
		GuildDungeonDesignTable table = new GuildDungeonDesignTable();
		GuildDungeonDesignData[] array = string.IsNullOrEmpty(json) ? null : JsonMapper.ToObject<GuildDungeonDesignData[]>(json);
		if (array != null) {
			foreach (GuildDungeonDesignData d in array) {
				table.datas[d.id] = d;
			}
		}
		return table;
	}

	public GuildDungeonDesignData GetGuildDungeonDesignData(int id) {
		GuildDungeonDesignData d;
		return datas.TryGetValue(id, out d) ? d : null;
	}

	/// <summary>
	/// The zones' ids in rising order.
	/// </summary>
	public int[] GetAllIDs() {
		return new List<int>(datas.Keys).ToArray();
	}
}
