using System.Collections.Generic;

/// <summary>
/// A stage's quest data: its map, the units on it, its events and music.
/// </summary>
public class QuestObject {
	/// <summary>
	/// A unit placed on the stage.
	/// </summary>
	public class UnitSlot {
		public int id { get; set; }
		public int x { get; set; }
		public int y { get; set; }
		/// <summary>
		/// The facing, 0 to 7 in eighths of a turn.
		/// </summary>
		public int dir { get; set; }
		/// <summary>
		/// The unit's level at each difficulty.
		/// </summary>
		public List<int> levels { get; set; }
		/// <summary>
		/// How an enemy decides (AI.AIType).
		/// </summary>
		public int ai { get; set; }
	}

	/// <summary>
	/// A prop on the map; block 1 makes its cell impassable.
	/// </summary>
	public class PropSlot {
		public int x { get; set; }
		public int y { get; set; }
		public int block { get; set; }
	}

	/// <summary>
	/// Values a stage sets on one of its units in place of the unit's own.
	/// </summary>
	public class UnitOverride {
	}

	/// <summary>
	/// An event that runs during the stage.
	/// </summary>
	public class EventSlot {
		public string eventID { get; set; }
		/// <summary>
		/// The turn it runs at (0: before the battle begins).
		/// </summary>
		public int turn { get; set; }
	}

	/// <summary>
	/// The stage's number in its area: 1 to n, as the quest pages count them (the tutorial, in area
	/// 0, is stage 0).
	/// </summary>
	public int id { get; set; }
	public string theme { get; set; }
	public string BGM { get; set; }
	/// <summary>
	/// The stage's difficulties, by their levels.
	/// </summary>
	public List<int> levels { get; set; }
	public List<UnitSlot> enemys { get; set; }
	public List<UnitSlot> allies { get; set; }
	public List<EventSlot> events { get; set; }
	public List<KnightsGuildBuilding> enemyGuildBuildings { get; set; }
	public int width { get; set; }
	public int height { get; set; }
	/// <summary>
	/// The cells column by column: heights, and kinds (99 can't be passed).
	/// </summary>
	public List<int> map { get; set; }
	public List<int> map_element { get; set; }
	/// <summary>
	/// The win and lose conditions (QuestConditionType) and, for each, its values in pairs.
	/// </summary>
	public List<int> conditionTypes { get; set; }
	public List<List<int>> conditions { get; set; }
	public int MaxTurn { get; set; }
	/// <summary>
	/// For each difficulty, the level (levelBonusThres) and the number of turns (turnBonusThres) a
	/// clear must keep within for its bonus; 0 for no bonus.
	/// </summary>
	public List<int> levelBonusThres { get; set; }
	public List<int> turnBonusThres { get; set; }
	public List<PropSlot> map_decors { get; set; }
	/// <summary>
	/// Cells holding a chest, as x, y pairs.
	/// </summary>
	public List<int> chests { get; set; }
	/// <summary>
	/// Bit 1: fallen units skip their death animation once the stage is decided.
	/// </summary>
	public int miscFlag { get; set; }

	private static Dictionary<int, List<QuestObject>> areas = new Dictionary<int, List<QuestObject>>();

	/// <summary>
	/// The quest of that stage (its id) in that area, from StaticData/QuestData/{area}.txt; null when
	/// there is none. The area's quests are read once and kept: a battle changes its quest (its
	/// events), so the battle's end reads them again with ForceLoadQuests.
	/// </summary>
	public static QuestObject GetQuestObject(int stageID, int areaID) {
		List<QuestObject> quests;
		if (!areas.TryGetValue(areaID, out quests)) {
			quests = ForceLoadQuests(areaID);
		}
		return quests != null ? quests.Find(q => q.id == stageID) : null;
	}

	/// <summary>
	/// The quests of that area, stage 1 first; null when there are none.
	/// </summary>
	public static QuestObject[] GetQuestObjects(int areaID) {
		List<QuestObject> quests;
		if (!areas.TryGetValue(areaID, out quests)) {
			quests = ForceLoadQuests(areaID);
		}
		return quests != null ? quests.ToArray() : null;
	}

	/// <summary>
	/// Reads the area's quests again from the file.
	/// </summary>
	public static List<QuestObject> ForceLoadQuests(int areaID) {
		string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestData/" + areaID + ".txt");
		List<QuestObject> quests = string.IsNullOrEmpty(text) ? null : LitJson.JsonMapper.ToObject<List<QuestObject>>(text);
		areas[areaID] = quests;
		return quests;
	}
}
