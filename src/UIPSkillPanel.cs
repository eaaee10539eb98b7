using UnityEngine;

/// <summary>
/// Names the passive skills that just worked, the attacker's and the target's.
/// </summary>
public class UIPSkillPanel : MonoBehaviour {
	public static UIPSkillPanel instance;
	public UILabel AttackerLabel;
	public UILabel TargetLabel;

	void Awake() {
		instance = this;
	}

	public void Show(int attackerPassive, int targetPassive) {
		AttackerLabel.text = attackerPassive >= 0 ? Caption.Get("P_Skill_" + attackerPassive) : string.Empty;
		TargetLabel.text = targetPassive >= 0 ? Caption.Get("P_Skill_" + targetPassive) : string.Empty;
	}

	public void Reset() {
		Show(-1, -1);
	}
}
