/*
 * Holds the battle flow for one scene: whose turn it is, the current selection step, the chosen
 * action, and the current unit, skill and targets. Setting CurrentState or TurnCount, or calling
 * ChangeTurn, also updates captions on the scene's info panel. The caption lists are static and
 * shared by all instances; they are built on the first construction.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameState
{
	/// <summary>
	/// Each value indexes TurnCaptions, so the order must match that list's five entries.
	/// </summary>
	public enum Turn
	{
		Player, // = 0,
		Guest, // = 1,
		Neutral, // = 2,
		Enemy, // = 3,
		Count, // = 4,
	};
	
	/// <summary>
	/// Each value indexes ActionCaptions and ActionTipCaptions, which hold eight entries each, one
	/// per value including Count.
	/// </summary>
	public enum State
	{
		SelectUnit, // = 0,
		SelectAction, // = 1,
		SelectActionTarget, // = 2,
		SelectGrid, // = 3,
		Moving, // = 4,
		MeleeAttacking, // = 5,
		RangedAttacking, // = 6,
		Count, // = 7,
	};

	public enum Actions
	{
		None = 0,
		Move = 1,
		Skill = 2,
		End = 3,
		EndTurn = 4,
		Cancel = 5,
		Stay = 6,
		KeepSinging = 7,
		Back = 8,
		OK = 9,
		Max = 10,
	};
	
	
	public static List<string> ActionCaptions = null;
	public static List<string> ActionTipCaptions;
	public static List<string> TurnCaptions;
	
	private State _currentState;
	private int _trun;
	private int _turnCount = 1;
    public  int TurnLimit = 6;
	private Actions _action;
	
	public Unit.EquipSkill CurrentSkill;
	public Unit CurrentUnit;
	public Unit CurrentTargetUnit;
	public Grid CurrentTargetGrid;
	public List<Grid> CurrentEffectedGrids;
	
	public GameState()
	{
		// The captions are built only once, and later instances reuse them.
		if (ActionCaptions == null || ActionTipCaptions == null || TurnCaptions == null)
		{
			ActionCaptions = new List<string>();
			ActionTipCaptions = new List<string>();
			
			ActionCaptions.Add(Caption.Get("BattleChooseUnit"));
			ActionCaptions.Add(Caption.Get("BattleChooseAction"));
			ActionCaptions.Add(Caption.Get("BattleTargetUnit"));
			ActionCaptions.Add(Caption.Get("BattleTargetCell"));
			ActionCaptions.Add(Caption.Get("BattleMoving"));
			ActionCaptions.Add(Caption.Get("BattleInAction"));
			ActionCaptions.Add(Caption.Get("BattleInAction"));
			ActionCaptions.Add("");
			
			ActionTipCaptions.Add(Caption.Get("BattleChooseUnitDesc"));
			ActionTipCaptions.Add(Caption.Get("BattleChooseActionDesc"));
			ActionTipCaptions.Add(Caption.Get("BattleTargetUnitDesc"));
			ActionTipCaptions.Add(Caption.Get("BattleTargetCellDesc"));
			ActionTipCaptions.Add("");
			ActionTipCaptions.Add("");
			ActionTipCaptions.Add("");
			ActionTipCaptions.Add("");
			
			TurnCaptions = new List<string>();
			TurnCaptions.Add(Caption.Get("BattlePlayerTurn"));
			TurnCaptions.Add(Caption.Get("BattleGuestTurn"));
			TurnCaptions.Add(Caption.Get("BattleNeutralTurn"));
			TurnCaptions.Add(Caption.Get("BattleEnemyTurn"));
			TurnCaptions.Add("");
		}
		
		CurrentEffectedGrids = new List<Grid>();
		CurrentState = State.SelectUnit;
	}

	/// <summary>
	/// Shallow copy: the clone shares CurrentEffectedGrids and the unit, skill and grid references
	/// with the original.
	/// </summary>
	public GameState Clone()
	{
		return (GameState) MemberwiseClone();
	}
	
	public int TurnCount
	{
		get { return _turnCount; }
		set 
		{ 
			_turnCount = value;
			// The label shows "count/limit" only while the count is within the limit. With
			// TurnLimit 6, setting the count to 7 leaves "6/6" on screen.
			if (_turnCount <= TurnLimit) 
				SceneController.GetInstance().panelInfo.TurnCaption.text = TurnCount.ToString() + "/" + TurnLimit.ToString();
		}
	}
	
	public State CurrentState
	{
		get { return _currentState; }
		set 
		{
			_currentState = value;
			if (SceneController.GetInstance() != null)
			{
				SceneController.GetInstance().panelInfo.ActionCaption.text = ActionCaptions[(int) _currentState];
				SceneController.GetInstance().panelInfo.ActionTipCaption.text = ActionTipCaptions[(int) _currentState];
			}
		}
	}
	
	public int CurrentTurn
	{
		get { return _trun; }
		set { _trun = value; }
	}
	/// <summary>
	/// A turn equal to the current one does nothing. Passing -1 keeps the current turn but still
	/// refreshes passives and the turn panel. The panel is not updated once the stage has ended.
	/// </summary>
	public void ChangeTurn(int turn = -1)
	{
		if (turn == CurrentTurn) return;
		if (turn == -1)
			turn = CurrentTurn;
		else
			CurrentTurn = turn;

		SceneController controller = SceneController.GetInstance();
		if (controller != null && controller.panelInfo != null && !controller.stageEnded)
		{
			controller.UpdatePassive();
			controller.panelInfo.ChangeTurn(CurrentTurn, TurnCaptions[CurrentTurn]);
		}
	}
	/// <summary>
	/// Changes the turn the same way, without updating passives or the panel.
	/// </summary>
	public void ChangeTuntWithoutAnim(int turn = -1)
	{
		if (turn == CurrentTurn) return;
		if (turn == -1)
			turn = CurrentTurn;
		else
			CurrentTurn = turn;
	}
	public Actions CurrentAction
	{
		get { return _action; }
		set { _action = value; }
	}

}
