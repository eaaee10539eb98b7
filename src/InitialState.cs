using UnityEngine;

/// <summary>
/// The stage's input while the player may act. A click on a unit of the player's that hasn't acted
/// selects it and lights its move range; a click on a lit cell moves it there along its path (on
/// its own cell, it stays) and shows its actions. A skill lights its range; a click on a lit cell
/// aims it (a single-target skill needs a unit there, a summon an empty cell) and lights the cells
/// it affects, which OK confirms and Cancel takes back; Back goes back to the actions. Stay ends the
/// unit's action.
/// </summary>
public class InitialState : StageInputState {
	private Unit unit;
	private System.Collections.Generic.List<Grid> range;

	private SceneController sc {
		get { return SceneController.GetInstance(); }
	}

	public override void Enter() {
		sc.gameState.CurrentState = GameState.State.SelectUnit;
		sc.gameState.CurrentAction = GameState.Actions.None;
		sc.SetGridCallback(ClickUnit);
	}

	private void ClickUnit(int x, int y) {
		Unit u = sc.GetUnit(new Point(x, y));
		if (u != null && u.Team == (int)GameState.Turn.Player && !u.IsActived) {
			SelectUnit(u);
		}
	}

	public override void SelectUnit(Unit u) {
		if (!sc.IsPlayerTurn) {
			return;
		}
		unit = u;
		sc.TurnOffCells();
		Unit.ClearActionButtons();
		sc.gameState.CurrentUnit = u;
		BattlePanel.CurrentUnit = u;
		sc.gameState.CurrentAction = GameState.Actions.Move;
		sc.LightUpCells(u.gridPos, new Point(0, u.MOV), GameState.Turn.Player, u.GetMoveOptionFlag(), Grid.FXState.MoveCell);
		sc.gameState.CurrentState = GameState.State.SelectGrid;
		sc.MainCamera.LookAt(u.transform.position);
		sc.SetGridCallback(MoveTo);
	}

	private void MoveTo(int x, int y) {
		Point p = new Point(x, y);
		Unit other = sc.GetUnit(p);
		if (other != null && other != unit) {
			ClickUnit(x, y);
			return;
		}
		Grid g = MapContainer.GetInstance().GetGrid(p);
		if (g == null || g.FXGridState != Grid.FXState.MoveCell) {
			return;
		}
		sc.TurnOffCells();
		sc.SetGridCallback(null);
		if (p == unit.gridPos) {
			ShowActions();
		}
		else {
			unit.actionEndingCallback = ShowActions;
			unit.Move(p);
		}
	}

	private void ShowActions() {
		unit.actionEndingCallback = null;
		unit.PopActions();
	}

	public override void ActionClicked(ActionButton button) {
		if (unit == null || !sc.IsPlayerTurn) {
			return;
		}
		switch (button.Actions) {
		case GameState.Actions.Skill:
			sc.gameState.CurrentSkill = button.equippedSkill;
			LightSkillRange();
			unit.PopActionCancel();
			break;
		case GameState.Actions.Cancel:
			LightSkillRange();
			unit.PopActionCancel();
			break;
		case GameState.Actions.OK:
			Unit.ClearActionButtons();
			unit.UseSkill();
			break;
		case GameState.Actions.End:
			sc.AliveTactics.StopSinging();
			Stay();
			break;
		case GameState.Actions.Stay:
		case GameState.Actions.KeepSinging:
			Stay();
			break;
		case GameState.Actions.Back:
			sc.TurnOffCells();
			sc.SetGridCallback(null);
			unit.PopActions();
			break;
		}
	}

	private void Stay() {
		Unit.ClearActionButtons();
		sc.TurnOffCells();
		unit.IsActived = true;
	}

	private void LightSkillRange() {
		Skill skill = sc.gameState.CurrentSkill.skill;
		sc.TurnOffCells();
		sc.gameState.CurrentAction = GameState.Actions.Skill;
		if (skill.IsSong) {
			sc.LightUpGlobalCells(skill.usage, unit, Grid.FXState.SkillCell);
		}
		else {
			sc.LightUpCells(unit.gridPos, skill.GetRange(), GameState.Turn.Player, skill.GetOptionFlag(), Grid.FXState.SkillCell);
		}
		sc.GetCellsOfState(ref range, Grid.FXState.SkillCell);
		sc.gameState.CurrentState = GameState.State.SelectActionTarget;
		sc.SetGridCallback(Aim);
	}

	private void Aim(int x, int y) {
		Point p = new Point(x, y);
		Grid g = MapContainer.GetInstance().GetGrid(p);
		if (g == null || !range.Contains(g)) {
			return;
		}
		Skill skill = sc.gameState.CurrentSkill.skill;
		bool occupied = sc.GetUnit(p) != null || sc.GetProp(p) != null;
		if (skill.skillType == Skill.Type.Summon ? occupied : (skill.Pattern == Skill.AttackPattern.Circle && !occupied)) {
			return;
		}
		LightSkillRange();
		sc.gameState.CurrentTargetGrid = g;
		unit.PrepareAttack(p);
		unit.PopCheckActions();
	}
}
