/*
 * Static data for one unit type, with helpers that sort unit IDs into numeric ranges and derive
 * values from the fields. Model and voice paths come from id, isProp, model and CV. Stats are
 * evaluated at a fixed level 1 through UnitNumericalData curves, and GetPropertyByStr maps key
 * strings onto those getters. GetKP, CanEquipSkill, GetMoveType and GetHp read shared ClientData
 * tables, which must already be loaded.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitDataObject
{
	public UnitDataObject()
	{
	}
	
	public static bool IsMyMainUnit(int unit_id)
	{
		return (unit_id < 2000 && unit_id >= 0);
	}

	public static bool IsGenericUnit(int unit_id)
	{
		return (unit_id >= 5000 && unit_id < 6000);
	}
	
	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this is 4000 to 4999 or 6000 and up; IDs 2000 to 3999
	/// and negatives fall in none of the three ranges.
	/// </summary>
	public static bool IsMonster(int unit_id)
	{
		return (unit_id >= 4000 && unit_id < 5000 || unit_id >= 6000);
	}

	/// <summary>
	/// Negative id gives null. Non-prop main units get a built-in prefab, female below 1000 and
	/// male from 1000 (id 1500 gives Unit/_builtin/AvatarUnit_Male.prefab); other non-props use
	/// model, or 3003 when model is empty, under Unit/; props use model with no folder.
	/// </summary>
	public string GetModelPath()
	{
		if (id < 0)
		{
			return null;
		}
		string result = string.Empty;
		if (!isProp)
		{
			if (IsMyMainUnit(id))
			{
				result = "Unit/_builtin/AvatarUnit_";
				result += ((id < 1000) ? "Female.prefab" : "Male.prefab");
			}
			else
			{
				result = string.IsNullOrEmpty(model) ? "3003" : model;
				result = "Unit/" + result + ".prefab";
			}
		}
		else
		{
			result = model + ".prefab";
		}
		return result;
	}
	
	public string GetCVPath()
	{
		if (id < 0 || CV < 0)
		{
			return null;
		}
		return "Unit/CV/" + CV.ToString() + "/";
	}

	/// <summary>
	/// rare is 1-based into the level table's rare array. The level-lv entry is added to limit
	/// times the level-1 entry: entries 100 and 20 with limit 2 give 140. An active dismissKPMul
	/// value then works per mille with integer division, so 1500 turns 140 into 210.
	/// </summary>
	public int GetKP(int lv, int limit)
	{
		LevelInfoObject levelInfo = ClientData.GetLevelInfo(lv);
		int ret = levelInfo.rare[rare - 1] + limit * ClientData.GetLevelInfo(1).rare[rare - 1];
		ClientData.ActivityDataObject activity = ClientData.instance.GetActivityDataObject(
		delegate(ClientData.ActivityDataObject data)
		{
			if (data.type != "dismissKPMul")
			{
				return false;
			}
			return true;
		});
		if (activity != null)
		{
			Debug.LogWarning(" activity : dismissKPMul");
			ret = ret * activity.value / 1000;
		}
		return ret;
	}
	
	/// <summary>
	/// A non-empty equipedUnits list alone decides, by this unit's ID. Otherwise the class skill
	/// list must hold the skill type, or the passive's EquipSkill effect must name that type or
	/// this skill ID. Missing class or skill data logs a warning and returns false.
	/// </summary>
	public bool CanEquipSkill(int skillID)
	{
		Skill skill = Skill.GetSkill(skillID);
		PassiveSkill passive = PassiveSkill.GetPassive(passiveSkill);
		ClassObject classData = ClientData.instance.GetClassData(_class);
		bool ret = false;
		if (classData == null || skill == null)
		{
			Debug.LogWarning("Bad unit data: " + id);
			return false;
		}
		if (skill.equipedUnits == null || skill.equipedUnits.Count <= 0)
		{
			if (classData.skill.Contains((int)skill.skillType))
            {
                ret = true;
            }
			if (passive != null)
			{
				PassiveSkill.Effect effect = passive.getEffectByType(PassiveSkill.Type.EquipSkill);
				if (effect != null)
				{
					if (effect.hasSkillType(skill) || effect.hasTargetID(skillID))
						ret = true;
				}
			}
		}
		else if (skill.equipedUnits.Contains(id))
		{
			ret = true;
		}
		return ret;
	}
	
	// Parameter functions from BattleUnit.cs
	// Only thing different is that we do not take item and skill buff into account.
	public int GetElement()
	{
		return element; 
	}
	
	/// <summary>
	/// Level is fixed at 1, so every stat getter below evaluates its curve at level 1.
	/// </summary>
	public int GetLv()
	{
		return 1; 
	}
	
	// Attack power;
	public int GetAttack()
	{
		return UnitNumericalData.getNewAtk(maxAtk, (UnitNumericalData.TalentType)curveAtk, GetLv());
	}
	
	// Defence;
	public int GetDefence()
	{
		return UnitNumericalData.getNewDef(maxDef, (UnitNumericalData.TalentType)curveDef, GetLv());
	}
	
	// Hit rate;
	public int GetHitRate()
	{
		return UnitNumericalData.getNewHit(maxHit, (UnitNumericalData.TalentType)curveHit, GetLv());
	}
	
	// Avoidance;
	public int GetDodge()
	{
		return UnitNumericalData.getNewDod(maxDod, (UnitNumericalData.TalentType)curveDod, GetLv());
	}
	
	// Critical hit;
	public int GetCritHit()
	{
		return UnitNumericalData.getNewCrt(maxCri, (UnitNumericalData.TalentType)curveCri, GetLv());
	}
	
	// Magic Power;
	public int GetMagicPower()
	{
		return UnitNumericalData.getNewMp(maxMag, (UnitNumericalData.TalentType)curveMag, GetLv());
	}
	
	// Move;
	public int GetMove()
	{
		return move;
	}

	public int GetClass()
	{
		return _class;
	}
	
	public int GetMoveType()
	{
		int classNum = GetClass();
		if (classNum < 0 || classNum >= ClientData.instance.StaticClassData.Length)
		{
			return -1;
		}
		return ClientData.instance.StaticClassData[classNum].type;
	}
	public int GetHp()
	{
		// Unlike the other getters, HP reads maxHP and curveHP from the shared unit-data entry for
		// this id, not from this object's fields.
		UnitDataObject unitData = ClientData.GetUnitData(id);
		return UnitNumericalData.getNewHp(unitData.maxHP, (UnitNumericalData.TalentType)unitData.curveHP, GetLv());
	}

	/// <summary>
	/// Exact, case-sensitive key match; Level always gives 1, LimitBreak 0 and an unknown key -1.
	/// </summary>
	public int GetPropertyByStr(string str)
	{
		if (str == "Level")
			return 1;
		if (str == "UnitClass")
			return GetClass();
		if (str == "UnitElem")
			return GetElement();
		if (str == "Dodge")
			return GetDodge();
		if (str == "Attack")
			return GetAttack();
		if (str == "Defence")
			return GetDefence();
		if (str == "MagicPower")
			return GetMagicPower();
		if (str == "Accuracy")
			return GetHitRate();
		if (str == "CriticalHit")
			return GetCritHit();
		if (str == "Move")
			return GetMove();
		if (str == "LimitBreak")
			return 0;
		if (str == "MoveType")
			return GetMoveType();
		if (str == "HP")
			return GetHp();
		if (str == "Rare")
			return rare;
		return -1;
	}
	
	/// <summary>
	/// 30 plus 10 for each of rare 3, 4 and 5 reached: rare 2 gives 30, rare 4 gives 50, rare 5 or
	/// more 60.
	/// </summary>
	public int GetMaxLv()
	{
		int result = 30;
		if (rare >= 3)
			result += 10;
		if (rare >= 4)
			result += 10;
		if (rare >= 5)
			result += 10;
		return result;
	}
	
	public static bool CanDismiss(int id)
	{
		UnitDataObject unit = ClientData.GetUnitData(id);
		if (unit == null) return false;
		return unit.dismiss;
	}

	public int id { get; set; }
    public string name { get; set; }	// maybe useless, but try not deleting it
	public bool isEpic { get; set; }
	public int _class { get; set; }
	public int rare { get; set; }
	public int levelCap { get; set; }
	public int gender { get; set; }
	public int passiveSkill { get; set; }
	
	public int element { get; set; }
	public int Height { get; set; }
	public int move { get; set; }
	public int curveHP { get; set; }
	public int curveAtk { get; set; }
	public int curveDef { get; set; }
	public int curveMag { get; set; }
	public int curveDod { get; set; }
	public int curveHit { get; set; }
	public int curveCri { get; set; }
	public int curveExp { get; set; }
	
	public int maxHP { get; set; }
	public int maxAtk { get; set; }
	public int maxDef { get; set; }
	public int maxMag { get; set; }
	public int maxDod { get; set; }
	public int maxHit { get; set; }
	public int maxCri { get; set; }
	public int block { get; set; }
	public int counter { get; set; }
	
	public List<int>fixedSkill { get; set; }
    
	public string model { get; set; }
	public object extraModel { get; set; }
	public object extraFunction { get; set; }
	
	public bool isProp;
	public bool noTurn;
	public bool dismiss;
	
	public int CV { get; set; }
	public int image { get; set; }
    public int size { get; set; }
    public int weapon { get; set; } // kind of weapon slot UW,NW,LW,SW. corresponds to the weapon slot macros in const.lua
    public List<int> weapon_type { get; set; }

}
