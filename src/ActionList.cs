using UnityEngine;

/// <summary>
/// The list of the selected unit's action buttons; it also tells when the player's side has done.
/// </summary>
public class ActionList : MonoBehaviour {
	/// <summary>
	/// In the player's turn, once every unit of the player's has acted the turn ends (true).
	/// </summary>
	public bool CheckTurnOver() {
		SceneController sc = SceneController.GetInstance();
		if (sc.stageEnded || sc.gameState.CurrentTurn != (int)GameState.Turn.Player) {
			return false;
		}
		if (sc.Units.Exists(u => u.Team == (int)GameState.Turn.Player && !u.IsActived)) {
			return false;
		}
		sc.EndTurn();
		return true;
	}
}
