using UnityEngine;

/// <summary>
/// Stat growth by level. A stat's static value is what it reaches at level 99; the unit's talent
/// curve decides how fast it gets there: early talents grow fast at first, late ones at the end.
/// </summary>
public class UnitNumericalData {
	public enum TalentType {
		Normal,
		Early,
		Late,
	}

	public const int MaxLevel = 99;

	/// <summary>
	/// Level 1 gives half the value, level 99 all of it. Example: 200 with a normal talent at level
	/// 50 gives 150.
	/// </summary>
	private static int Grow(int max, TalentType curve, int lv) {
		float t = Mathf.Clamp01((lv - 1) / (float)(MaxLevel - 1));
		if (curve == TalentType.Early) {
			t = Mathf.Sqrt(t);
		}
		else if (curve == TalentType.Late) {
			t = t * t;
		}
		return Mathf.RoundToInt(max * (0.5f + 0.5f * t));
	}

	public static int getNewHp(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewAtk(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewDef(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewMp(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewHit(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewDod(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
	public static int getNewCrt(int max, TalentType curve, int lv) { return Grow(max, curve, lv); }
}
