using UnityEngine;

/// <summary>
/// The battle's panel: the turn (count/limit and whose turn, with its banner), what to do now and a
/// tip, the morale of the player's side, the passive skills that just worked, the chests picked up
/// and the list of the selected unit's actions. CurrentUnit is the unit whose actions are shown.
/// </summary>
public class BattlePanel : MonoBehaviour {
	public static Unit CurrentUnit;

	public UILabel TurnCaption;
	public UILabel TurnBanner;
	public UILabel ActionCaption;
	public UILabel ActionTipCaption;
	public UILabel MoraleCaption;
	public UILabel ChestCaption;
	public ActionList actionList;

	public void ChangeTurn(int turn, string caption) {
		TurnBanner.text = caption;
	}

	/// <summary>
	/// Shows the passive skills of the attacker (a) and of the target (b); -1 for none.
	/// </summary>
	public void SetPassiveSkills(int a, int b) {
		if (UIPSkillPanel.instance != null) {
			UIPSkillPanel.instance.Show(a, b);
		}
	}

	/// <summary>
	/// A chest picked up: the n-th of the stage, of that rarity.
	/// </summary>
	public void AddChest(int n, int rarity) {
		ChestCaption.text = (n + 1) + " (" + rarity + ")";
	}
}
