using UnityEngine;

/// <summary>
/// The player's input in the Stage scene. Clicks on the board's cells go to the grid callback the
/// current state set (SceneController.SetGridCallback), clicks on action buttons to the state:
/// InitialState while the player may act, DisabledState while not. The board ignores clicks while
/// frozen, and a cell ignores a click that another button took in the same frame.
/// </summary>
public class StageInputHandler {
	private static StageInputHandler instance;
	private StageInputState state = new DisabledState();
	private int exButtonFrame = -1;

	public static StageInputHandler GetInstance() {
		if (instance == null) {
			instance = new StageInputHandler();
		}
		return instance;
	}

	public void ChangeState<T>() where T : StageInputState, new() {
		state = new T();
		state.Enter();
	}

	public void ExButtonClickFlag() {
		exButtonFrame = Time.frameCount;
	}

	public void CellClicked(Grid g) {
		if (!TableCreator.IsFrozen && exButtonFrame != Time.frameCount) {
			SceneController.GetInstance().CallGridCallback(g.pos.X, g.pos.Y);
		}
	}

	public void ActionClicked(ActionButton button) {
		if (!TableCreator.IsFrozen) {
			state.ActionClicked(button);
		}
	}

	/// <summary>
	/// Selects the unit as if the player had clicked it (a unit that may act again).
	/// </summary>
	public void SelectUnitBypass(Unit u) {
		state.SelectUnit(u);
	}
}

/// <summary>
/// A state of the stage's input: what it does on entering, on a unit to select and on an action.
/// </summary>
public class StageInputState {
	public virtual void Enter() {
	}

	public virtual void SelectUnit(Unit u) {
	}

	public virtual void ActionClicked(ActionButton button) {
	}
}
