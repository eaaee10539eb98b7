using System.Collections.Generic;

/// <summary>
/// One of the player's units as the server holds it: which unit it is, its experience, limit
/// breaks and the three skills set in its slots (-1 for an empty slot).
/// </summary>
public class UnitObject {
	public int id { get; set; }
	public int exp { get; set; }
	public int limit { get; set; }
	public int skill1 { get; set; }
	public int skill2 { get; set; }
	public int skill3 { get; set; }
	/// <summary>
	/// The uuid of the equipped weapon the unit fights with; empty for none.
	/// </summary>
	public string weapon { get; set; }

	/// <summary>
	/// The unit's level, as GetLv gives it.
	/// </summary>
	public int lv {
		get { return GetLv(); }
	}

	/// <summary>
	/// The unit's name in the player's language.
	/// </summary>
	public string GetLocalName() {
		return Caption.Get("unit_" + id);
	}

	/// <summary>
	/// The highest level whose experience, on the unit's experience curve, the unit has reached.
	/// </summary>
	public int GetLv() {
		UnitDataObject data = ClientData.GetUnitData(id);
		int curve = data != null ? data.curveExp : 0;
		int lv = 1;
		for (int l = 2; ; l++) {
			LevelInfoObject info = ClientData.GetLevelInfo(l);
			if (info == null || info.Level != l || info.expType == null || curve >= info.expType.Length || info.expType[curve] > exp) {
				break;
			}
			lv = l;
		}
		return lv;
	}
}
