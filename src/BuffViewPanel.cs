using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The buffs on the field: the selected unit's, or every unit's, each with the turns it has left.
/// </summary>
public class BuffViewPanel : MonoBehaviour {
	public UILabel TitleLabel;
	public UILabel BuffLabel;

	public void OpenUnitBuffView() {
		Unit u = BattlePanel.CurrentUnit;
		TitleLabel.text = u != null ? u.name : string.Empty;
		BuffLabel.text = u != null ? Lines(u) : string.Empty;
	}

	public void OpenTotalBuffView() {
		TitleLabel.text = Caption.Get("AllBuffs");
		List<string> lines = new List<string>();
		foreach (Unit u in SceneController.GetInstance().Units) {
			if (u.buffs.Count > 0) {
				lines.Add(u.name + ": " + Lines(u));
			}
		}
		BuffLabel.text = string.Join("\n", lines.ToArray());
	}

	private static string Lines(Unit u) {
		int turn = SceneController.GetInstance().gameState.TurnCount;
		return string.Join(", ", u.buffs.ConvertAll(b => Buff.GetBuff(b.id).name + " " + (b.durationMultiplier - (turn - b.activationTurn))).ToArray());
	}
}
