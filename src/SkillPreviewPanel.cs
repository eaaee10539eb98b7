using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The unit preview's skill list: opening it slides it in with the current unit's own skills
/// (and closes the weapon list); the same call slides it out again.
/// </summary>
public class SkillPreviewPanel : PreviewListPanel {
	public bool isSkillOpen = false;
	private Vector3 closePosition = new Vector3(0, 0, 0);
	private Vector3 openPosition = new Vector3(0, 210, 0);

	public void OpenSkillList() {
		isSkillOpen = !isSkillOpen;
		clearList();
		if (isSkillOpen) {
			PreviewMode.instance.enableWeaponList(false);
			UnitDataObject unit = ClientData.GetUnitData(PreviewMode.instance.SceneRoot.UnitID);
			if (unit != null && unit.fixedSkill != null) {
				foreach (int id in unit.fixedSkill) {
					AddItem("Skill_" + id, PreviewMode.GetSkillObj(id).name);
				}
			}
			Reposition();
		}
		TweenParms tp = new TweenParms();
		tp.Prop("localPosition", isSkillOpen ? openPosition : closePosition);
		tp.Ease(EaseType.EaseOutQuad);
		HOTween.To(transform, 0.47f, tp);
	}
}
