using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle's rules: whether a skill hits, is blocked or countered, the damage or healing it
/// gives, the morale it brings and the buffs it puts on. Rolls come from a table of random numbers
/// made from a seed (InitRTable), so a battle can be played again. The constants come from the
/// rule settings (StaticData/RuleConfig.txt) when the Stage scene starts.
/// </summary>
public class BattleLogic {
	/// <summary>
	/// One result of a skill on one target.
	/// </summary>
	public class BattleInfo {
		public enum BattleResult {
			Damage,
			Heal,
			/// <summary>Only the skill's buffs are put on.</summary>
			Buff,
			Block,
			Flee,
			/// <summary>A hit after which the target strikes back.</summary>
			Counter,
			SpecialCounter,
			SkillCounter,
			LifeSteal,
		}

		public BattleResult Result;
		/// <summary>
		/// The HP taken, or given by a heal.
		/// </summary>
		public int Damage;
		public bool IsCriticalHit;
		public bool Knockback;
		/// <summary>
		/// The hit fells the target whatever its HP.
		/// </summary>
		public bool SuddenDeath;
		/// <summary>
		/// The passive skills that worked for the attacker (A) and the target (B); -1 for none.
		/// </summary>
		public int APassiveSkillId = -1;
		public int BPassiveSkillId = -1;
		/// <summary>
		/// The morale the attacker's side and the target's side gain (or lose).
		/// </summary>
		public int OwnMorale;
		public int TargetMorale;
		public int SubjectUnitIdx = -1;
		public string extraFXName;
		public int skillCounterBuffID = -1;
		public int skillCounterValue;

		public bool isDealingDamage() {
			return Result == BattleResult.Damage || Result == BattleResult.Counter || Result == BattleResult.SkillCounter || Result == BattleResult.LifeSteal;
		}

		/// <summary>
		/// A landed hit, which allies can follow with a combo.
		/// </summary>
		public bool isComboable() {
			return isDealingDamage() && Damage > 0;
		}

		public bool isKnockback() {
			return Knockback;
		}

		public bool isSuddenDeath() {
			return SuddenDeath;
		}
	}

	public static float C_matk = 1f, C_matkBonus = 0.2f, C_mdefBounus = 0.2f, C_mdef = 1f, C_Mblock = 0.5f;
	public static float C_healBounus = 0.2f, C_heal = 1f, C_recover = 0.05f, C_recDefBonus = 0.1f;
	/// <summary>
	/// The most of an attack that defence can stop.
	/// </summary>
	public static float C_MaxDefRate = 0.75f;
	/// <summary>
	/// Damage above each gate is scaled by its rate, gate by gate; a gate of 0 is off.
	/// </summary>
	public static float reduceDmg_gate_1, reduceDmg_gate_2, reduceDmg_gate_3, reduceDmg_gate_4;
	public static float reduceDmg_rate_1, reduceDmg_rate_2, reduceDmg_rate_3, reduceDmg_rate_4;
	public static float recoverRate = 1f, healRate = 1f;

	/// <summary>
	/// Morale for a hit, a critical hit, a fall, a heal or buff; the side hit loses MoraleWounded.
	/// </summary>
	public const int MoraleHit = 5, MoraleCritical = 10, MoraleKill = 10, MoraleSupport = 5, MoraleWounded = -3;

	private static List<int> rTable;
	private static int rIndex;

	/// <summary>
	/// A new table of size random numbers from the seed; rolls start at its beginning.
	/// </summary>
	public static void InitRTable(int seed, int size) {
		System.Random random = new System.Random(seed);
		rTable = new List<int>();
		for (int i = 0; i < size; i++) {
			rTable.Add(random.Next(0, 1000000));
		}
		rIndex = 0;
	}

	/// <summary>
	/// The next number of the table, from 0 up to (not including) n.
	/// </summary>
	public static int Roll(int n) {
		if (rTable == null) {
			InitRTable(0, 2000);
		}
		int r = rTable[rIndex % rTable.Count] % n;
		rIndex++;
		return r;
	}

	/// <summary>
	/// Rolls the skill on the target. accumulated is the damage the target has taken from this
	/// action so far: a target it would fell doesn't strike back. isCounter marks the counter
	/// itself and noCounter a hit that can't be countered. The skill's buffs go on at once.
	/// </summary>
	public static BattleInfo GetResult(Unit attacker, Unit target, Skill skill, bool isCounter, bool noCounter, int accumulated) {
		BattleInfo info;
		int value = ProbeResultValue(attacker, target, skill, false, out info);
		info.SubjectUnitIdx = attacker.initIdx;
		if (info.Result == BattleInfo.BattleResult.Heal || info.Result == BattleInfo.BattleResult.Buff) {
			info.OwnMorale = MoraleSupport;
			GiveBuffs(attacker, target, skill);
			return info;
		}
		if (Roll(1000) >= ProbeEvasion(attacker, target, skill)) {
			info.Result = BattleInfo.BattleResult.Flee;
			info.Damage = 0;
			return info;
		}
		if (Roll(100) < (skill.IsMagic ? (int)(target.Block * C_Mblock) : target.Block)) {
			info.Result = BattleInfo.BattleResult.Block;
			info.Damage = 0;
			return info;
		}
		if (!skill.IsMagic && Roll(100) < attacker.Critical) {
			info.IsCriticalHit = true;
			info.Damage = value * 3 / 2;
		}
		info.Knockback = skill.TargetMove > 0;
		info.OwnMorale = info.IsCriticalHit ? MoraleCritical : MoraleHit;
		info.TargetMorale = MoraleWounded;
		if ((int)target.HP - accumulated - info.Damage <= 0) {
			info.OwnMorale += MoraleKill;
		}
		else if (!noCounter && !isCounter && !target.isProp && attacker.gridPos.ManhattanDistance(target.gridPos) <= 1 && Roll(100) < target.CounterAtk) {
			info.Result = BattleInfo.BattleResult.Counter;
		}
		GiveBuffs(attacker, target, skill);
		return info;
	}

	/// <summary>
	/// The same roll; prevValue, the damage of the skill counter before, counts as taken.
	/// </summary>
	public static BattleInfo GetSkillCounterResult(Unit attacker, Unit target, Skill skill, bool isCounter, bool noCounter, int prevValue) {
		BattleInfo info = GetResult(attacker, target, skill, isCounter, noCounter, prevValue);
		info.skillCounterValue = info.Damage;
		return info;
	}

	/// <summary>
	/// The chance, in per mille, that the skill hits: magic, heals and buffs always do; else
	/// 600 + 10 for each point the attacker's hit rate passes the target's dodge, within 0 to 1000.
	/// </summary>
	public static int ProbeEvasion(Unit attacker, Unit target, Skill skill) {
		if (skill.IsMagic || !Skill.UsageDamage(skill.usage)) {
			return 1000;
		}
		return Mathf.Clamp(600 + (attacker.HitRate - target.Dodge) * 10, 0, 1000);
	}

	/// <summary>
	/// What the skill gives the target when it lands, without rolls: a heal (a heal skill on an
	/// ally), buffs only (a skill that neither damages nor heals) or damage. Damage is the attack
	/// (physical, or magic for a magic skill) times Power in percent, less what defence stops (its
	/// share of attack plus defence, at most C_MaxDefRate), then scaled above the gates; at least 1.
	/// A probe (the AI weighing a skill) counts no more than the target's HP, or its missing HP for
	/// a heal.
	/// </summary>
	public static int ProbeResultValue(Unit attacker, Unit target, Skill skill, bool probe, out BattleInfo info) {
		info = new BattleInfo();
		if (Skill.UsageHeal(skill.usage) && (target.IsFriendly(attacker) || !Skill.UsageDamage(skill.usage))) {
			info.Result = BattleInfo.BattleResult.Heal;
			info.Damage = HealCalculator(ClientData.GetSS_Heal(null, attacker) * skill.Power / 100f, ClientData.GetSS_Recover(null, target));
			if (probe) {
				info.Damage = Mathf.Min(info.Damage, (int)target.MaxHP - (int)target.HP);
			}
			return info.Damage;
		}
		if (!Skill.UsageDamage(skill.usage)) {
			info.Result = BattleInfo.BattleResult.Buff;
			return 0;
		}
		float atk = skill.IsMagic ? ClientData.GetSS_MagAtk(null, attacker) : ClientData.GetSSPAtk(null, attacker);
		float def = skill.IsMagic ? ClientData.GetSS_MagDef(null, target) : ClientData.GetSS_PDef(null, target);
		float raw = atk * skill.Power / 100f;
		float stopped = atk + def > 0 ? Mathf.Min(def / (atk + def), C_MaxDefRate) : 0f;
		int damage = Mathf.Max(1, (int)ReduceByGates(raw * (1f - stopped)));
		info.Result = BattleInfo.BattleResult.Damage;
		info.Damage = probe ? Mathf.Min(damage, (int)target.HP) : damage;
		return info.Damage;
	}

	private static float ReduceByGates(float damage) {
		float[] gates = { reduceDmg_gate_1, reduceDmg_gate_2, reduceDmg_gate_3, reduceDmg_gate_4 };
		float[] rates = { reduceDmg_rate_1, reduceDmg_rate_2, reduceDmg_rate_3, reduceDmg_rate_4 };
		float result = damage;
		for (int i = 0; i < gates.Length; i++) {
			if (gates[i] > 0f && damage > gates[i]) {
				float top = i + 1 < gates.Length && gates[i + 1] > gates[i] ? Mathf.Min(damage, gates[i + 1]) : damage;
				result -= (top - gates[i]) * (1f - rates[i]);
			}
		}
		return result;
	}

	/// <summary>
	/// HP healed: the heal's value at healRate plus the healed unit's recovery at recoverRate.
	/// </summary>
	public static int HealCalculator(float value, int recover) {
		return (int)(value * healRate + recover * recoverRate);
	}

	/// <summary>
	/// Puts a buff of from's on to.
	/// </summary>
	public static void HandleBuff(Unit from, Unit to, int buffID) {
		to.ApplyBuff(from, buffID, Buff.GetPropertyMultitpier(buffID), Buff.GetPropertyAdder(buffID), Buff.GetHpEffectValue(buffID));
	}

	private static void GiveBuffs(Unit attacker, Unit target, Skill skill) {
		if (skill.buffIDs == null || skill.IsBuffZone || skill.IsSong) {
			return;
		}
		foreach (int id in skill.buffIDs) {
			HandleBuff(attacker, target, id);
		}
	}
}
