using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A* path finding on a grid of cells: four neighbours a cell, one step costing 1. A cell is entered
/// only when it is walkable in the search's context; with a unit given, each step also follows that
/// unit's moving rules (SceneController.CanStep), except that other units never block the goal, so
/// a path can lead to the unit being approached. Without a unit, units are ignored.
/// </summary>
public class SpatialAStar<TPathNode, TUserContext> where TPathNode : IPathNode<TUserContext> {
	private static readonly Point[] steps = { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
	private TPathNode[,] grid;

	public SpatialAStar(TPathNode[,] inGrid) {
		grid = inGrid;
	}

	/// <summary>
	/// The cells from start to end, both included (start alone when they are the same); null when
	/// end can't be reached.
	/// </summary>
	public LinkedList<TPathNode> Search(Point start, Point end, TUserContext inContext, Unit unit) {
		if (!Inside(start) || !Inside(end) || !grid[end.X, end.Y].IsWalkable(inContext)) {
			return null;
		}
		Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
		Dictionary<Point, int> cost = new Dictionary<Point, int>();
		List<Point> open = new List<Point>();
		cost[start] = 0;
		open.Add(start);
		while (open.Count > 0) {
			// The open cell of the lowest estimate; ties go to the one opened first.
			int best = 0;
			for (int i = 1; i < open.Count; i++) {
				if (cost[open[i]] + open[i].ManhattanDistance(end) < cost[open[best]] + open[best].ManhattanDistance(end)) {
					best = i;
				}
			}
			Point p = open[best];
			open.RemoveAt(best);
			if (p == end) {
				LinkedList<TPathNode> path = new LinkedList<TPathNode>();
				for (Point q = end; ; q = cameFrom[q]) {
					path.AddFirst(grid[q.X, q.Y]);
					if (q == start) {
						return path;
					}
				}
			}
			foreach (Point step in steps) {
				Point n = p + step;
				if (!Inside(n) || !grid[n.X, n.Y].IsWalkable(inContext)) {
					continue;
				}
				if (unit != null && !SceneController.GetInstance().CanStep(unit.Team, unit.GetMoveOptionFlag(), p, n, n == end)) {
					continue;
				}
				int c = cost[p] + 1;
				int old;
				if (cost.TryGetValue(n, out old) && old <= c) {
					continue;
				}
				cost[n] = c;
				cameFrom[n] = p;
				if (!open.Contains(n)) {
					open.Add(n);
				}
			}
		}
		return null;
	}

	private bool Inside(Point p) {
		return p.X >= 0 && p.Y >= 0 && p.X < grid.GetLength(0) && p.Y < grid.GetLength(1) && grid[p.X, p.Y] != null;
	}
}
