using UnityEngine;

/// <summary>
/// One of the selected unit's action buttons: a skill (with its icon, the count left and its
/// cooldown) or an action such as stay, back, OK or cancel. A skill that is banned, cooling down or
/// needs more morale than the side has can't be pressed.
/// </summary>
public class ActionButton : MonoBehaviour {
	public static Color normalC = Color.white;
	public static Color fixedC = new Color(1f, 0.85f, 0.4f);
	public static Color bannedFixedC = new Color(0.5f, 0.42f, 0.2f);
	public static Vector3 offset = new Vector3(0f, -60f, 0f);
	public static Vector3 scale = Vector3.one;
	public static Vector3 tweenStartOffset = new Vector3(200f, 0f, 0f);
	public static float delay = 0.05f;
	public static float delayDelta = 0.05f;
	/// <summary>
	/// An action button was clicked in this frame: a cell of the stage preview takes no tap then.
	/// </summary>
	public static bool actionButtonClicked;

	public GameState.Actions Actions;
	public UILabel cap;
	public UISprite Icon;
	public UILabel Num;
	public bool IsFixedSkill;
	public Unit.EquipSkill equippedSkill;

	public static GameObject GetPrefabRef() {
		return Resources.Load("UI/Prefab/ActionButton", typeof(GameObject)) as GameObject;
	}

	/// <summary>
	/// Named "Action_" and the action, or "Skill_" and the skill's id.
	/// </summary>
	public void Setup(GameState.Actions action, int skillID = -1, bool banned = false) {
		Actions = action;
		bool usable = true;
		if (action == GameState.Actions.Skill) {
			Skill skill = Skill.GetSkill(skillID);
			Unit unit = BattlePanel.CurrentUnit;
			int cd = unit != null ? unit.GetSkillCDTime(skillID) : 0;
			usable = !banned && (unit == null || unit.CanSkillCast(skillID));
			name = "Skill_" + skillID;
			cap.text = skill.Name + (cd > 0 ? " (" + cd + ")" : string.Empty);
			Icon.spriteName = "skill_" + skillID;
		}
		else {
			name = "Action_" + action;
			cap.text = Caption.Get("Action" + action);
		}
		GetComponent<UIButton>().isEnabled = usable;
	}

	void OnClick() {
		actionButtonClicked = true;
		StageInputHandler.GetInstance().ActionClicked(this);
	}
}
