using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A group of quests, from StaticData/QuestGroup.txt: a chapter (its stages are the quests of the
/// area of the same id), shown on the quest page's tab of its category once the chapters before it
/// are cleared, or a raid, a group of type "raid" whose stages are playable inside its time window.
/// </summary>
public class QuestGroupObject {
	/// <summary>
	/// The quest page's tab a chapter goes to; none leaves it to the chapter's id.
	/// </summary>
	public enum QuestCategory {
		none,
		main,
		branch,
		irregular,
		gaiden,
		guild,
	}

	public int groupId { get; set; }
	public QuestCategory groupCategory { get; set; }
	/// <summary>
	/// The caption key of the chapter's name.
	/// </summary>
	public string name { get; set; }
	private string img;
	/// <summary>
	/// The chapter's banner: the table names it under the game's files, whose address the server's
	/// client info gives (AssetManager.fileBaseURL), as it does for the bundles.
	/// </summary>
	public string imgUrl {
		get { return string.IsNullOrEmpty(img) ? img : AssetManager.fileBaseURL + img; }
		set { img = value; }
	}
	/// <summary>
	/// The chapters to clear through their last stage first.
	/// </summary>
	public List<int> prevQuests { get; set; }
	/// <summary>
	/// 0 keeps the chapter closed.
	/// </summary>
	public int groupCondition { get; set; }
	/// <summary>
	/// A boss group, not listed as a chapter.
	/// </summary>
	public bool BossTag { get; set; }
	/// <summary>
	/// When the group is open.
	/// </summary>
	public TimePeriod time { get; set; }
	/// <summary>
	/// The rewards for clearing the whole chapter; a chapter with any shows its progress.
	/// </summary>
	public List<int> completionRewards { get; set; }
	public string type { get; set; }
	public int areaID { get; set; }
	public List<int> stages { get; set; }

	private static QuestGroupObject[] groups;

	/// <summary>
	/// All groups, in the table's order.
	/// </summary>
	public static QuestGroupObject[] GetQuestGroups() {
		if (groups == null) {
			string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestGroup.txt");
			groups = string.IsNullOrEmpty(text) ? new QuestGroupObject[0] : JsonMapper.ToObject<QuestGroupObject[]>(text);
		}
		return groups;
	}

	/// <summary>
	/// The group of that id, or null.
	/// </summary>
	public static QuestGroupObject GetQuestArea(int groupId) {
		return Array.Find(GetQuestGroups(), g => g.groupId == groupId);
	}

	/// <summary>
	/// The group is open now (one without a time window never is).
	/// </summary>
	public bool IsQuestTimeOK() {
		return time != null && time.IsInTime(ClientData.GetApproxServerTime());
	}

	/// <summary>
	/// The raid stages open now, by (area, stage).
	/// </summary>
	public static Dictionary<KeyValuePair<int, int>, QuestObject> GetCurrentRaidQuest() {
		Dictionary<KeyValuePair<int, int>, QuestObject> result = new Dictionary<KeyValuePair<int, int>, QuestObject>();
		foreach (QuestGroupObject g in GetQuestGroups()) {
			if (g.type != "raid" || g.stages == null || !g.IsQuestTimeOK()) {
				continue;
			}
			foreach (int stage in g.stages) {
				result[new KeyValuePair<int, int>(g.areaID, stage)] = QuestObject.GetQuestObject(stage, g.areaID);
			}
		}
		return result;
	}
}
