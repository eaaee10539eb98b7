using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The home page's button to the player's next stage, shown as "area-stage".
/// </summary>
public class NewNextStage : MonoBehaviour {
	public UILabel stageLabel;

	public void Setup() {
		int bigPart, smallPart;
		GetProgress(out bigPart, out smallPart);
		stageLabel.text = bigPart + "-" + smallPart;
	}

	/// <summary>
	/// The player's progress: the highest area with a cleared stage (bigPart) and the number of its
	/// last cleared stage (smallPart); 1 and 0 before any clear. An area's entry 0 counts its
	/// cleared levels, entry n is stage n.
	/// </summary>
	public static void GetProgress(out int bigPart, out int smallPart) {
		bigPart = 1;
		smallPart = 0;
		UserDataObject user = ClientData.instance.UserData;
		if (user == null || user.questComplete == null) {
			return;
		}
		foreach (KeyValuePair<string, int[]> area in user.questComplete) {
			int areaID;
			if (!int.TryParse(area.Key, out areaID) || area.Value == null || areaID < bigPart) {
				continue;
			}
			for (int stage = area.Value.Length - 1; stage >= 1; stage--) {
				if (area.Value[stage] != 0) {
					if (areaID > bigPart || stage > smallPart) {
						bigPart = areaID;
						smallPart = stage;
					}
					break;
				}
			}
		}
	}
}
