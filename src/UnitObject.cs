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
	/// A locked unit is kept: it can't be dismissed.
	/// </summary>
	public bool locked { get; set; }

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

	/// <summary>
	/// The highest level the unit may reach: its rarity's, and 5 more for each limit break.
	/// </summary>
	public int GetMaxLv() {
		UnitDataObject data = ClientData.GetUnitData(id);
		return (data != null ? data.GetMaxLv() : 1) + limit * 5;
	}

	/// <summary>
	/// The karma (KP) that dismissing the unit pays back, by its level and limit breaks.
	/// </summary>
	public int GetKP() {
		UnitDataObject data = ClientData.GetUnitData(id);
		return data != null ? data.GetKP(GetLv(), limit) : 0;
	}

	/// <summary>
	/// The unit's value of a sorting key (as UnitDataObject.GetPropertyByStr names them), at the
	/// unit's level and limit breaks; -1 for an unknown unit or key.
	/// </summary>
	public int GetPropertyByStr(string str) {
		UnitDataObject d = ClientData.GetUnitData(id);
		if (d == null) {
			return -1;
		}
		int lv = GetLv();
		switch (str) {
		case "Level": return lv;
		case "LimitBreak": return limit;
		case "HP": return UnitNumericalData.getNewHp(d.maxHP, (UnitNumericalData.TalentType)d.curveHP, lv);
		case "Attack": return UnitNumericalData.getNewAtk(d.maxAtk, (UnitNumericalData.TalentType)d.curveAtk, lv);
		case "Defence": return UnitNumericalData.getNewDef(d.maxDef, (UnitNumericalData.TalentType)d.curveDef, lv);
		case "MagicPower": return UnitNumericalData.getNewMp(d.maxMag, (UnitNumericalData.TalentType)d.curveMag, lv);
		case "Accuracy": return UnitNumericalData.getNewHit(d.maxHit, (UnitNumericalData.TalentType)d.curveHit, lv);
		case "Dodge": return UnitNumericalData.getNewDod(d.maxDod, (UnitNumericalData.TalentType)d.curveDod, lv);
		case "CriticalHit": return UnitNumericalData.getNewCrt(d.maxCri, (UnitNumericalData.TalentType)d.curveCri, lv);
		}
		return d.GetPropertyByStr(str);
	}
}
