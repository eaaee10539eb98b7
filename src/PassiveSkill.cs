using System.Collections.Generic;
using LitJson;

/// <summary>
/// A unit's passive skill, from StaticData/PassiveSkill.txt: a list of effects, each of one type.
/// </summary>
public class PassiveSkill {
	public enum Type {
		Property,
		Buff,
		EquipSkill,
	}

	/// <summary>
	/// One effect: its type, the skill types and the ids it applies to.
	/// </summary>
	public class Effect {
		public Type type { get; set; }
		public List<int> skillTypes { get; set; }
		public List<int> targetIDs { get; set; }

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
	/// The first effect of that type, or null.
	/// </summary>
	public Effect getEffectByType(Type type) {
		return effects != null ? effects.Find(e => e.type == type) : null;
	}
}
