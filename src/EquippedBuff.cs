using System.Collections.Generic;

/// <summary>
/// A buff on a unit: which buff (its static data read through the id), the turn it took effect,
/// the HP it gives or takes each turn, and the unit it came from. It ends when durationMultiplier
/// turns have passed since activationTurn.
/// </summary>
public class EquippedBuff {
	public int id;
	public int activationTurn;
	public int timesUsed;
	public int hpEffectValue;
	public int UniqueBattleFieldIDFrom = -1;

	public Buff.Type type {
		get { return Buff.GetBuff(id).type; }
	}

	public Buff.EffectType effectType {
		get { return Buff.GetBuff(id).effectType; }
	}

	public Unit.Property affectedProperty {
		get { return Buff.GetBuff(id).affectedProperty; }
	}

	public float propertyMultiplier {
		get { return Buff.GetBuff(id).propertyMultiplier; }
	}

	public int propertyAdder {
		get { return Buff.GetBuff(id).propertyAdder; }
	}

	public int durationMultiplier {
		get { return Buff.GetBuff(id).duration; }
	}

	public int priority {
		get { return Buff.GetBuff(id).priority; }
	}

	public string BuffFX {
		get { return Buff.GetBuff(id).buffFX; }
	}

	public List<Skill.Type> invalidSkillType {
		get { return Buff.GetBuff(id).invalidSkillType; }
	}

	public bool IsOver(int turnCount) {
		return turnCount - activationTurn >= durationMultiplier;
	}
}
