using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A skill's static data, from StaticData/Skill.txt, found by its index in that table.
/// </summary>
public class Skill {
	public enum Type {
		Attack,
		Magic,
		Heal,
		Buff,
		Debuff,
		Summon,
		Song,
		Tactical,
	}

	private static List<Skill> skills;

	/// <summary>
	/// The index of the combo attack, the skill a weapon's combo level raises.
	/// </summary>
	public const int ComboSkillIndex = 3;

	public int id { get; set; }
	public string name { get; set; }
	public Type skillType { get; set; }
	public int Element { get; set; }
	public int Rare { get; set; }
	public int maxLv { get; set; }
	/// <summary>
	/// The skill's strength; for a summon, the summoned unit's id.
	/// </summary>
	public int Power { get; set; }
	/// <summary>
	/// The music a song skill plays, as a "BGM/..." path.
	/// </summary>
	public string SongBGMName { get; set; }
	/// <summary>
	/// The units that alone may equip the skill; empty for any unit whose class allows it.
	/// </summary>
	public List<int> equipedUnits { get; set; }

	/// <summary>
	/// The skill's name as the player's language gives it.
	/// </summary>
	public string Name {
		get { return Caption.Get("Skill_" + id); }
	}

	public int GetMaxLv() {
		return maxLv;
	}

	/// <summary>
	/// A value to sort by, named as the sorting page's keys: "Rare", "SkillType", "Element",
	/// "Power"; 0 for other keys.
	/// </summary>
	public int GetPropertyByStr(string key) {
		switch (key) {
		case "Rare": return Rare;
		case "SkillType": return (int)skillType;
		case "Element": return Element;
		case "Power": return Power;
		}
		return 0;
	}

	/// <summary>
	/// -1 until the table is loaded, which the first GetSkill does.
	/// </summary>
	public static int GetSkillCount() {
		return skills == null ? -1 : skills.Count;
	}

	public static Skill GetSkill(int index) {
		if (skills == null) {
			string text = AssetManager.GetInstance().LoadTXT("StaticData/Skill.txt");
			skills = string.IsNullOrEmpty(text) ? new List<Skill>() : JsonMapper.ToObject<List<Skill>>(text);
		}
		return index >= 0 && index < skills.Count ? skills[index] : null;
	}
}
