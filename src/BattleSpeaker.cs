using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A unit's lines in battle, from StaticData/BattleSpeaker.txt by unit id: for each event a few
/// lines, one picked at random. A unit with no lines fails to set up.
/// </summary>
public class BattleSpeaker : MonoBehaviour {
	/// <summary>
	/// The lines of each event (SceneController.SpeakEvent).
	/// </summary>
	public class Dialogs {
		public List<string> buff, CVAttack, beforeAttack, afterAttack, knockEnemy, allyKnockEnemy;
		public List<string> retreat, defeat, beenAttacked, receiveBuff, receiveDebuff;
	}

	private static Dictionary<string, Dialogs> lines;

	public int UnitID;
	public bool IsFailed;
	public Dialogs DialogData;

	public void Init() {
		if (lines == null) {
			string text = AssetManager.GetInstance().LoadTXT("StaticData/BattleSpeaker.txt");
			lines = string.IsNullOrEmpty(text) ? new Dictionary<string, Dialogs>() : JsonMapper.ToObject<Dictionary<string, Dialogs>>(text);
		}
		IsFailed = !lines.TryGetValue(UnitID.ToString(), out DialogData);
	}

	/// <summary>
	/// One of the lines at random; null when there are none.
	/// </summary>
	public static string GetDialog(List<string> dialogs) {
		return dialogs == null || dialogs.Count == 0 ? null : dialogs[Random.Range(0, dialogs.Count)];
	}

	public string GetDialog(SceneController.SpeakEvent ev) {
		return GetDialog(typeof(Dialogs).GetField(ev.ToString()).GetValue(DialogData) as List<string>);
	}
}
