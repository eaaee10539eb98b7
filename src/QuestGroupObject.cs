using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A group of quests open for a while, from StaticData/QuestGroup.txt: a raid is a group of type
/// "raid" whose stages are playable inside its time window.
/// </summary>
public class QuestGroupObject {
	public int id { get; set; }
	public string type { get; set; }
	public int areaID { get; set; }
	public List<int> stages { get; set; }
	public string beginTime { get; set; }
	public string endTime { get; set; }

	private static List<QuestGroupObject> groups;

	private static List<QuestGroupObject> Groups() {
		if (groups == null) {
			string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestGroup.txt");
			groups = string.IsNullOrEmpty(text) ? new List<QuestGroupObject>() : JsonMapper.ToObject<List<QuestGroupObject>>(text);
		}
		return groups;
	}

	/// <summary>
	/// The raid stages open now, by (area, stage).
	/// </summary>
	public static Dictionary<KeyValuePair<int, int>, QuestObject> GetCurrentRaidQuest() {
		Dictionary<KeyValuePair<int, int>, QuestObject> result = new Dictionary<KeyValuePair<int, int>, QuestObject>();
		DateTime now = ClientData.GetApproxServerTime(false);
		foreach (QuestGroupObject g in Groups()) {
			if (g.type != "raid" || g.stages == null || !MiscUtilities.IsInTime(now, g.beginTime, g.endTime)) {
				continue;
			}
			foreach (int stage in g.stages) {
				result[new KeyValuePair<int, int>(g.areaID, stage)] = QuestObject.GetQuestObject(stage, g.areaID);
			}
		}
		return result;
	}
}
