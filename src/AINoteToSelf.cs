using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Used in pretty much all of the instances related to calculating and leveraging AI.
/// Carries all sorts of useful things around that the AI can use to do its thing.
/// </summary>
public class AINoteToSelf {

	public Unit weakestUnit;
	
	// a movement destination
	public Point moveTo = new Point(Point.Invalid,Point.Invalid);

	// a skill to use, and the spot where you want it
	public Point skillTarget = new Point(Point.Invalid,Point.Invalid);
	public int skillToUseIndex = -1;
	public int singleTargetSkillIndex = -1;

	// cells to include in attack area
	public List<Point> targetCells = new List<Point>();
	// units targeted by AoE attack
	public List<Unit> targetUnits = new List<Unit>();

	public bool IsTargetUnit( Unit u ) {
		if ( targetUnits != null && targetUnits.Count > 0 ) {
			for ( int i = 0; i < targetUnits.Count; i++ ) {
				// Matches by UnitID rather than reference; a null u throws here.
				if ( targetUnits[i].UnitID == u.UnitID ) {
					return true;
				}
			}
		}
		return false;
	}

	public bool HasMoveTarget() {
		return moveTo.IsValid();
	}

	public bool HasSkillTarget() {
		// A valid cell alone is not enough; a skill index must also be set.
		return skillTarget.IsValid() && skillToUseIndex >= 0;
	}

	public void ClearMove() {
		// Point.Invalid marks "no target"; HasMoveTarget relies on Point.IsValid rejecting it.
		moveTo.X = moveTo.Y = Point.Invalid;
	}

	/// <summary>
	/// Also drops weakestUnit and the single-target index; targetCells and targetUnits are kept.
	/// </summary>
	public void ClearSkill() {
		skillTarget.X = skillTarget.Y = Point.Invalid;
		skillToUseIndex = -1;
		weakestUnit = null;
		singleTargetSkillIndex = -1;
	}

	public void Clear() {
		ClearMove(); ClearSkill();
	}

}
