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
	}

	/// <summary>
	/// An event that runs during the stage.
	/// </summary>
	public class EventSlot {
		public string eventID { get; set; }
	}

	public string theme { get; set; }
	public string BGM { get; set; }
	public List<UnitSlot> enemys { get; set; }
	public List<UnitSlot> allies { get; set; }
	public List<EventSlot> events { get; set; }
	public List<KnightsGuildBuilding> enemyGuildBuildings { get; set; }

	/// <summary>
	/// The quest of that stage in that area, from StaticData/QuestData/{area}.txt; null when there
	/// is none.
	/// </summary>
	public static QuestObject GetQuestObject(int stageID, int areaID) {
		string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestData/" + areaID + ".txt");
		if (string.IsNullOrEmpty(text)) {
			return null;
		}
		List<QuestObject> quests = LitJson.JsonMapper.ToObject<List<QuestObject>>(text);
		return stageID >= 1 && stageID <= quests.Count ? quests[stageID - 1] : null;
	}
}
