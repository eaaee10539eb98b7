using UnityEngine;

/// <summary>
/// The board that names the skill being used (empty for a skill shown by its own scene).
/// </summary>
public class SkillBoard : MonoBehaviour {
	private static SkillBoard instance;
	public UILabel NameLabel;

	void Awake() {
		instance = this;
		gameObject.SetActive(false);
	}

	public static void Show(int skillID) {
		Skill skill = Skill.GetSkill(skillID);
		instance.NameLabel.text = skill != null ? skill.Name : string.Empty;
		instance.gameObject.SetActive(true);
	}

	public static void Close() {
		instance.gameObject.SetActive(false);
		TotalComboPanel.GetInstance().EndChain();
	}
}
