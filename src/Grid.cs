using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One cell of the battle map: its place, height, whether it can be passed, the zone buffs laid on
/// it and its highlight (move, skill or effect cell), shown by an effect object named after the
/// state while lit. A click on it goes to the stage's input.
/// </summary>
public class Grid : MonoBehaviour, IPathNode<Grid> {
	public enum FXState {
		Inactive = 0,
		MoveCell,
		SkillCell,
		EffectCell
	};

	public bool CanPass = true;
	public float Height = 0.5f;
	public Point pos = new Point();
	public List<GridBuff> GridBuffs = new List<GridBuff>();

	private bool isActive = false;
	private FXState state = FXState.Inactive;
	private GameObject fx;

	/// <summary>
	/// Lit shows the cell as a move cell (a path being walked); off clears it.
	/// </summary>
	public void LitSwitch(bool isOn) {
		isActive = isOn;
		state = isOn ? FXState.MoveCell : FXState.Inactive;
		ShowFX();
	}

	public FXState FXGridState {
		get {
			return isActive ? state : FXState.Inactive;
		}
		set {
			LitSwitch(value != FXState.Inactive);
			state = value;
			ShowFX();
		}
	}

	public void UpdateFXGridPos() {
		if (fx != null) {
			fx.transform.position = new Vector3(transform.position.x, Height + 0.05f, transform.position.z);
		}
	}

	public bool IsWalkable(Grid inContext) {
		return CanPass;
	}

	void OnClick() {
		StageInputHandler.GetInstance().CellClicked(this);
	}

	private void ShowFX() {
		if (fx == null) {
			if (!isActive) {
				return;
			}
			fx = Instantiate(SceneController.GetInstance().GetVFXPrefab("FX/FX_Grid")) as GameObject;
			fx.transform.parent = transform;
			UpdateFXGridPos();
		}
		fx.name = state.ToString();
		fx.SetActive(isActive);
	}
}
