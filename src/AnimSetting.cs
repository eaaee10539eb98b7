using System.Collections.Generic;
using LitJson;

/// <summary>
/// The animation clips of each animation set, from StaticData/AnimSetting.txt: for a set (and
/// optionally a weapon type, as "set_type") the clip path of each animation name.
/// </summary>
public class AnimSetting {
	private Dictionary<string, Dictionary<string, string>> sets;

	/// <summary>
	/// The clips of the set for that weapon type, else of the set; null when it has none.
	/// </summary>
	public Dictionary<string, string> OverrideMapping(int unitID, int weaponType, string animation) {
		if (sets == null) {
			string text = AssetManager.GetInstance().LoadTXT("StaticData/AnimSetting.txt");
			sets = string.IsNullOrEmpty(text) ? new Dictionary<string, Dictionary<string, string>>() : JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(text);
		}
		Dictionary<string, string> clips;
		if (sets.TryGetValue(animation + "_" + weaponType, out clips) || sets.TryGetValue(animation, out clips)) {
			return clips;
		}
		return null;
	}
}
