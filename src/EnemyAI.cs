using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The turns of the sides the game plays (guests, neutrals, enemies): each of the side's units in
/// turn decides by the AI's decision tree, with its side's note of targets, and carries it out. Also
/// the AI's measures of how good a cell is for getting at a target.
/// </summary>
public class EnemyAI {
	/// <summary>
	/// Set while a unit's move or action plays; the AI waits for it to clear.
	/// </summary>
	public static bool unitIsActing = false;

	public static IEnumerator TeamAct(int team) {
		SceneController sc = SceneController.GetInstance();
		AI.currentNote = team == (int)GameState.Turn.Enemy ? AI.enemyNote : team == (int)GameState.Turn.Neutral ? AI.neutralNote : AI.allyNote;
		foreach (Unit u in sc.Units.FindAll(x => x.Team == team)) {
			if (sc.stageEnded) {
				yield break;
			}
			if ((int)u.HP <= 0 || !u.gameObject.activeSelf) {
				continue;
			}
			AI.currentNote.Clear();
			sc.gameState.CurrentUnit = u;
			AI.TestAI.Evaluate(u);
			sc.TurnOffCells();
			IEnumerator e = AI.ExecuteThought(u);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			sc.TurnOffCells();
			yield return new WaitForSeconds(0.3f);
		}
	}

	/// <summary>
	/// The cells from min to max steps (Manhattan distance) around center, on the map or not; null
	/// for a negative max.
	/// </summary>
	public static List<Point> GetRawPosInRange(Point center, int max, int min) {
		if (max < 0) {
			return null;
		}
		List<Point> result = new List<Point>();
		for (int dx = -max; dx <= max; dx++) {
			for (int dy = -max; dy <= max; dy++) {
				int d = Mathf.Abs(dx) + Mathf.Abs(dy);
				if (d >= min && d <= max) {
					result.Add(center + new Point(dx, dy));
				}
			}
		}
		return result;
	}

	/// <summary>
	/// How far pos is from getting within range of target: the steps beyond range; lower is better.
	/// </summary>
	public static int CalculateScoreAdv(Point pos, Point target, int range) {
		return Mathf.Max(0, pos.ManhattanDistance(target) - range);
	}

	/// <summary>
	/// The same along a path to the target: the steps from pos to the path plus those left on the
	/// path to its end, beyond range.
	/// </summary>
	public static int CalculateScoreAdvPath(Point pos, LinkedList<Grid> path, int range) {
		int best = int.MaxValue;
		int left = path.Count - 1;
		foreach (Grid g in path) {
			best = Mathf.Min(best, pos.ManhattanDistance(g.pos) + left);
			left--;
		}
		return Mathf.Max(0, best - range);
	}

	/// <summary>
	/// For a line skill: 0 for a cell in the target's row or column within range, else the distance.
	/// </summary>
	public static int CalculateScoreWithLineAE(Point pos, Point target, int range) {
		int d = pos.ManhattanDistance(target);
		return (pos.X == target.X || pos.Y == target.Y) && d <= range ? 0 : d;
	}
}
