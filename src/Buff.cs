using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A buff's static data, from StaticData/Buff.txt, found by its id: its kind, whether it helps or
/// harms, the property it changes (a multiplier and an adder), HP it gives or takes each turn, how
/// many turns it lasts, how many copies stack, and its effect.
/// </summary>
public class Buff {
	public enum Type {
		/// <summary>Changes affectedProperty.</summary>
		Normal,
		/// <summary>Gives (or, negative, takes) hpEffectValue HP at each of its unit's turns.</summary>
		AffectHPOverTime,
		/// <summary>Counts its turns from the first time it was put on.</summary>
		Countdown,
		Taunt,
		SkillAbsorb,
		SkillReduce,
		SkillCounter,
		/// <summary>The unit counts as having no element.</summary>
		ElementNullify,
		/// <summary>Earth and Fire, Water and Wind swap.</summary>
		ElementReverse,
		/// <summary>Puts on the buffs of the passive skill named by param.</summary>
		PSkill,
		/// <summary>The unit can't use skills of the types in invalidSkillType.</summary>
		InvalidateSkillType,
	}

	public enum EffectType {
		buff,
		debuff,
	}

	private static Dictionary<int, Buff> buffs;

	public int id { get; set; }
	public string name { get; set; }
	public Type type { get; set; }
	public EffectType effectType { get; set; }
	public Unit.Property affectedProperty { get; set; }
	public float propertyMultiplier { get; set; }
	public int propertyAdder { get; set; }
	public int hpEffectValue { get; set; }
	/// <summary>
	/// The turns the buff lasts.
	/// </summary>
	public int duration { get; set; }
	public int maxStack { get; set; }
	/// <summary>
	/// A unit's buffs are kept in this order, lowest first.
	/// </summary>
	public int priority { get; set; }
	public int param { get; set; }
	public string buffFX { get; set; }
	public List<Skill.Type> invalidSkillType { get; set; }

	public static Buff GetBuff(int id) {
		if (buffs == null) {
			buffs = new Dictionary<int, Buff>();
			string text = AssetManager.GetInstance().LoadTXT("StaticData/Buff.txt");
			if (!string.IsNullOrEmpty(text)) {
				foreach (Buff b in JsonMapper.ToObject<List<Buff>>(text)) {
					buffs[b.id] = b;
				}
			}
		}
		Buff buff;
		return buffs.TryGetValue(id, out buff) ? buff : null;
	}

	public static Type GetType(int id) {
		return GetBuff(id).type;
	}

	public static int GetParam(int id) {
		return GetBuff(id).param;
	}

	public static int GetDurationMultiplier(int id) {
		return GetBuff(id).duration;
	}

	public static int GetMaxStackCount(int id) {
		return GetBuff(id).maxStack;
	}

	public static float GetPropertyMultitpier(int id) {
		return GetBuff(id).propertyMultiplier;
	}

	public static int GetPropertyAdder(int id) {
		return GetBuff(id).propertyAdder;
	}

	public static int GetHpEffectValue(int id) {
		return GetBuff(id).hpEffectValue;
	}
}
