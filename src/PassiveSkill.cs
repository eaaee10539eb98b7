using System.Collections.Generic;
using LitJson;

/// <summary>
/// A unit's passive skill, from StaticData/PassiveSkill.txt: a list of effects, each of one type.
/// In battle an effect works when its trigger comes and its chance (rate, in percent) is rolled.
/// </summary>
public class PassiveSkill {
	public enum Type {
		Property,
		Buff,
		EquipSkill,
		Special,
	}

	/// <summary>
	/// When a battle effect works: all through the battle, while one of the units listed in param
	/// is on the field, when an ally falls, or when its unit fells a target.
	/// </summary>
	public enum TriggerTime {
		InBattle,
		UnitPresent,
		AllyDead,
		KillingBlow,
	}

	/// <summary>
	/// Whom a buff effect goes to: Giving puts it on its own unit.
	/// </summary>
	public enum TypeEffect {
		Giving,
	}

	/// <summary>
	/// Effects with rules of their own: acting again after a kill (power: how often), acting power
	/// times a turn, blocking combos on the unit, and heals of the listed skill types dealing damage.
	/// </summary>
	public enum Special {
		None,
		GodOfWar,
		TimeBackTrack,
		Analysis,
		HealGiveDamage,
	}

	/// <summary>
	/// One effect: its type, the skill types and the ids it applies to.
	/// </summary>
	public class Effect {
		public Type type { get; set; }
		public List<int> skillTypes { get; set; }
		public List<int> targetIDs { get; set; }
		public Unit.Faction faction { get; set; }
		public TriggerTime trigger { get; set; }
		public Unit.Property property { get; set; }
		public TypeEffect typeEffect { get; set; }
		public Special special { get; set; }
		public float ratio { get; set; }
		public float adder { get; set; }
		public int power { get; set; }
		/// <summary>
		/// The chance, in percent, that the effect works when triggered.
		/// </summary>
		public int rate { get; set; }
		/// <summary>
		/// Unit ids (UnitPresent) or buff ids (a buff effect).
		/// </summary>
		public List<int> param { get; set; }

		public float GetRatio() {
			return ratio;
		}

		public float GetAdder() {
			return adder;
		}

		public int GetPower() {
			return power;
		}

		public List<int> getParam() {
			return param;
		}

		/// <summary>
		/// The i-th of the param values; -1 past its end.
		/// </summary>
		public int getTargetParam(int i) {
			return param != null && i < param.Count ? param[i] : -1;
		}

		/// <summary>
		/// Rolls the effect's chance.
		/// </summary>
		public bool isOccurrence() {
			return BattleLogic.Roll(100) < rate;
		}

		public bool hasSkillType(Skill skill) {
			return skillTypes != null && skillTypes.Contains((int)skill.skillType);
		}

		public bool hasTargetID(int id) {
			return targetIDs != null && targetIDs.Contains(id);
		}
	}

	private static Dictionary<int, PassiveSkill> passives;

	public int id { get; set; }
	public List<Effect> effects { get; set; }

	public static PassiveSkill GetPassive(int id) {
		if (passives == null) {
			passives = new Dictionary<int, PassiveSkill>();
			string text = AssetManager.GetInstance().LoadTXT("StaticData/PassiveSkill.txt");
			if (!string.IsNullOrEmpty(text)) {
				foreach (PassiveSkill p in JsonMapper.ToObject<List<PassiveSkill>>(text)) {
					passives[p.id] = p;
				}
			}
		}
		PassiveSkill passive;
		return passives.TryGetValue(id, out passive) ? passive : null;
	}

	/// <summary>
	/// The effects' chances, comma separated, for the skill's tip.
	/// </summary>
	public static string GetDetailedDesc(int id) {
		PassiveSkill p = GetPassive(id);
		if (p == null || p.effects == null) {
			return string.Empty;
		}
		return string.Join(",", p.effects.ConvertAll(e => e.rate + "%").ToArray());
	}

	/// <summary>
	/// The effect at that place of the list, or null.
	/// </summary>
	public Effect getEffectById(int index) {
		return effects != null && index >= 0 && index < effects.Count ? effects[index] : null;
	}

	/// <summary>
	/// The first effect for that side, trigger and type that changes the property; null if none.
	/// </summary>
	public Effect getPSEffect(Unit.Faction faction, TriggerTime trigger, Type type, Unit.Property property) {
		return effects != null ? effects.Find(e => e.faction == faction && e.trigger == trigger && e.type == type && e.property == property) : null;
	}

	/// <summary>
	/// The first effect for that side, trigger and type that goes the way typeEffect says.
	/// </summary>
	public Effect getPSEffect(Unit.Faction faction, TriggerTime trigger, Type type, TypeEffect typeEffect) {
		return effects != null ? effects.Find(e => e.faction == faction && e.trigger == trigger && e.type == type && e.typeEffect == typeEffect) : null;
	}

	public Effect getSpecialEffect(Special special) {
		return effects != null ? effects.Find(e => e.type == Type.Special && e.special == special) : null;
	}

	/// <summary>
	/// A heal of that skill turns into damage for this unit.
	/// </summary>
	public bool isHealGiveDamage(Skill skill) {
		Effect e = getSpecialEffect(Special.HealGiveDamage);
		return e != null && e.hasSkillType(skill);
	}

	/// <summary>
	/// The first effect of that type, or null.
	/// </summary>
	public Effect getEffectByType(Type type) {
		return effects != null ? effects.Find(e => e.type == type) : null;
	}
}
