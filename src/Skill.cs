using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A skill's static data, from StaticData/Skill.txt, found by its index in that table: what it
/// does (usage flags), whom and where it reaches (pattern, range, effect range), its strength,
/// cooldown and morale cost, the buffs it gives and how it is shown.
/// </summary>
public class Skill {
	/// <summary>
	/// The shape a skill affects: the aimed cell (Circle), a diamond around it (BombAE), a ring
	/// around the caster (FlashAE) or a straight line from the caster (LineAE).
	/// </summary>
	public enum AttackPattern {
		Circle,
		BombAE,
		FlashAE,
		LineAE,
	}

	/// <summary>
	/// The usage flags: whom a skill reaches and what it does to them.
	/// </summary>
	public const int UseEnemy = 1, UseAlly = 2, UseDamage = 4, UseHeal = 8, UseBuff = 16, UseDebuff = 32;

	/// <summary>
	/// The index of the combo attack, the skill a weapon's combo level raises.
	/// </summary>
	public const int ComboSkillIndex = 3;

	/// <summary>
	/// The rows of the other skills units use without equipping them: the counter and the combo's
	/// ranged shot.
	/// </summary>
	public const int CounterSkillIndex = 4, ComboShootSkillIndex = 5;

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
	/// The name the game's rules know the skill by ("Counter Attack", "Lead"...).
	/// </summary>
	public string IDName { get; set; }
	public int usage { get; set; }
	public AttackPattern Pattern { get; set; }
	/// <summary>
	/// The cast range, min and max.
	/// </summary>
	public List<int> range { get; set; }
	/// <summary>
	/// The blast radius, and the width of a line.
	/// </summary>
	public List<int> effectRange { get; set; }
	public bool IgnoreGeoLimit { get; set; }
	public bool CanTriggerCombo { get; set; }
	/// <summary>
	/// Can't reach the cells next to the caster.
	/// </summary>
	public bool IsReduceMelee { get; set; }
	/// <summary>
	/// A song that doesn't touch its singer.
	/// </summary>
	public bool IsReduceSelf { get; set; }
	/// <summary>
	/// Lays a zone buff (ZoneBuff buffIDs[0]) on the cells it affects.
	/// </summary>
	public bool IsBuffZone { get; set; }
	/// <summary>
	/// How far the caster rushes toward, and the targets are pushed from, the aim.
	/// </summary>
	public int SelfMove { get; set; }
	public int TargetMove { get; set; }
	/// <summary>
	/// Turns before it can be cast again.
	/// </summary>
	public int CDTime { get; set; }
	public int MoraleCost { get; set; }
	public int multiHit { get; set; }
	public List<int> buffIDs { get; set; }
	public string animName { get; set; }
	public string cutscene { get; set; }
	public string hitFX { get; set; }
	public string targetFX { get; set; }
	public string songFX { get; set; }
	/// <summary>
	/// Seconds the skill's effects take to play out.
	/// </summary>
	public float delay { get; set; }
	/// <summary>
	/// Milliseconds of the caster's own effect; 0 for none.
	/// </summary>
	public int UniqueFXAnimationTime { get; set; }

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

	public int Range {
		get { return GetRange().Max; }
	}

	public int EffectedRange {
		get { return GetEffectRange().X; }
	}

	public bool IsAOE {
		get { return Pattern != AttackPattern.Circle || EffectedRange > 0; }
	}

	public bool IsMagic {
		get { return skillType == Type.Magic; }
	}

	public bool IsSong {
		get { return skillType == Type.Song; }
	}

	/// <summary>
	/// (min, max); (1, 1) when the table gives none.
	/// </summary>
	public Point GetRange() {
		return range != null && range.Count >= 2 ? new Point(range[0], range[1]) : new Point(1, 1);
	}

	/// <summary>
	/// (radius, width); (0, 1) when the table gives none.
	/// </summary>
	public Point GetEffectRange() {
		return effectRange != null && effectRange.Count >= 2 ? new Point(effectRange[0], effectRange[1]) : new Point(0, 1);
	}

	/// <summary>
	/// The cell selection flags (SceneController.GridSelectionFlag) of its targeting.
	/// </summary>
	public int GetOptionFlag() {
		return (int)(IgnoreGeoLimit ? SceneController.GridSelectionFlag.IgnoreGeoLimit : SceneController.GridSelectionFlag.Ordinary);
	}

	/// <summary>
	/// The effects at a skill level; the same at every level.
	/// </summary>
	public string GetHitFX(int lv) {
		return hitFX;
	}

	public string GetTargetFX(int lv) {
		return targetFX;
	}

	public string GetSongFX(int lv) {
		return songFX;
	}

	public static bool UsageEnemy(int usage) {
		return (usage & UseEnemy) != 0;
	}

	public static bool UsageAlly(int usage) {
		return (usage & UseAlly) != 0;
	}

	public static bool UsageDamage(int usage) {
		return (usage & UseDamage) != 0;
	}

	public static bool UsageHeal(int usage) {
		return (usage & UseHeal) != 0;
	}

	public static bool UsageBuff(int usage) {
		return (usage & UseBuff) != 0;
	}

	public static bool UsageDebuff(int usage) {
		return (usage & UseDebuff) != 0;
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
