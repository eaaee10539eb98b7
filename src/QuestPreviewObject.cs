using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A stage's quest data as the stage preview editor reads it and writes it back: every field of
/// the stage in StaticData/QuestData/{area}.txt, with the decorations and the replacement tiles of
/// its map. The battle reads the same file as QuestObject.
/// </summary>
public class QuestPreviewObject {
	/// <summary>
	/// A unit placed on the stage: an enemy's id, or -1 (the player's team) and -2 (a support) for
	/// allies; its level and HP at each difficulty and the values it takes in place of its own.
	/// </summary>
	public class UnitSlot {
		public int id { get; set; }
		public int x { get; set; }
		public int y { get; set; }
		public int dir { get; set; }
		public int[] levels { get; set; }
		public int[] hp { get; set; }
		public UnitOverride[] ud { get; set; }
	}

	/// <summary>
	/// Values a stage sets on one of its units in place of the unit's own; -1 leaves one unset.
	/// </summary>
	public class UnitOverride : QuestObject.UnitOverride {
	}

	/// <summary>
	/// An event that runs during the stage, at its turn.
	/// </summary>
	public class Event {
		public string eventID { get; set; }
		public int turn { get; set; }
	}

	/// <summary>
	/// A decoration on a cell (block 1: it blocks the cell), or a tile put in place of a cell's
	/// own; id is the number of the theme's object ("o" and the id).
	/// </summary>
	public class Decor {
		public int id { get; set; }
		public int x { get; set; }
		public int y { get; set; }
		public int dir { get; set; }
		public int block { get; set; }
	}

	public int id { get; set; }
	public string name { get; set; }
	public int level { get; set; }
	public List<int> levels { get; set; }
	public int cost { get; set; }
	public string theme { get; set; }
	public int width { get; set; }
	public int height { get; set; }
	/// <summary>
	/// The cells column by column (x = i / height): heights (0 no tile) and elements (1 a road, 99
	/// a cell that can't be passed; others a decoration).
	/// </summary>
	public List<int> map { get; set; }
	public List<int> map_element { get; set; }
	public List<Decor> map_decors { get; set; }
	public List<Decor> replace_tiles { get; set; }
	public List<UnitSlot> enemys { get; set; }
	public List<UnitSlot> allies { get; set; }
	public List<int> rewardGolds { get; set; }
	public List<int> firstRewards { get; set; }
	public List<int> specialRewards { get; set; }
	public List<int> specialRewards_probability { get; set; }
	public List<int> normalRewards { get; set; }
	public List<int> normalRewards_probability { get; set; }
	public List<int> exps { get; set; }
	public int MaxTurn { get; set; }
	public List<int> turnBonusThres { get; set; }
	public List<int> turnBonusRewardIDs { get; set; }
	public List<int> levelBonusThres { get; set; }
	public List<int> levelBonusRewardIDs { get; set; }
	public List<Event> events { get; set; }
	public List<int> prevQuests { get; set; }
	public string BG { get; set; }
	public string BGM { get; set; }
	public List<int> conditionTypes { get; set; }
	public List<QuestConditionContent> conditions { get; set; }

	private static Dictionary<int, QuestPreviewObject[]> areas = new Dictionary<int, QuestPreviewObject[]>();

	/// <summary>
	/// The area's stages as last read (read now if never); none for an area without a file.
	/// </summary>
	public static QuestPreviewObject[] GetQuestObjects(int areaID) {
		QuestPreviewObject[] quests;
		if (!areas.TryGetValue(areaID, out quests)) {
			quests = ForceLoadQuests(areaID);
		}
		return quests;
	}

	/// <summary>
	/// The stage of that id in the area, as for QuestObject; null when there is none.
	/// </summary>
	public static QuestPreviewObject GetQuestObject(int stageID, int areaID) {
		QuestPreviewObject[] quests = GetQuestObjects(areaID);
		return Array.Find(quests, q => q.id == stageID);
	}

	/// <summary>
	/// Reads the area's stages again from the file, which the editor may have written.
	/// </summary>
	public static QuestPreviewObject[] ForceLoadQuests(int areaID) {
		string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestData/" + areaID + ".txt");
		QuestPreviewObject[] quests = string.IsNullOrEmpty(text) ? new QuestPreviewObject[0] : JsonMapper.ToObject<QuestPreviewObject[]>(text);
		areas[areaID] = quests;
		return quests;
	}
}
