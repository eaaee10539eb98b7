using UnityEngine;

/// <summary>
/// Plays units' voices: for an event of the battle, the unit's voice clip of that event, from its
/// voice folder (Unit/CV/{id}/); units without a voice say nothing.
/// </summary>
public class CVManager {
	private static CVManager instance;

	public static CVManager GetInstance() {
		if (instance == null) {
			instance = new CVManager();
		}
		return instance;
	}

	public void CVSpeak(SceneController.SpeakEvent ev, Unit u, string line) {
		if (u == null) {
			return;
		}
		UnitDataObject data = ClientData.GetUnitData(u.UnitID);
		string path = data != null ? data.GetCVPath() : null;
		if (path != null) {
			SystemSFX.GetInstance().Play(path + ev);
		}
	}
}
