using UnityEngine;

/// <summary>
/// A cell of the battle grid (X, Y), or a range given as (min, max). A value: copies never share.
/// -2147483647 in either part marks "no cell".
/// </summary>
public struct Point {
	public const int Invalid = -2147483647;

	public int X;
	public int Y;

	public Point(int x, int y) {
		X = x;
		Y = y;
	}

	public Point(Point p) {
		X = p.X;
		Y = p.Y;
	}

	/// <summary>
	/// For a range, its lower end.
	/// </summary>
	public int Min {
		get { return Mathf.Min(X, Y); }
	}

	/// <summary>
	/// For a range, its upper end.
	/// </summary>
	public int Max {
		get { return Mathf.Max(X, Y); }
	}

	public int AbsMin {
		get { return Mathf.Min(Mathf.Abs(X), Mathf.Abs(Y)); }
	}

	public bool IsValid() {
		return X != Invalid && Y != Invalid;
	}

	public void Assign(Point p) {
		X = p.X;
		Y = p.Y;
	}

	public int ManhattanDistance(Point p) {
		return Mathf.Abs(X - p.X) + Mathf.Abs(Y - p.Y);
	}

	public static Point operator +(Point a, Point b) {
		return new Point(a.X + b.X, a.Y + b.Y);
	}

	public static Point operator -(Point a, Point b) {
		return new Point(a.X - b.X, a.Y - b.Y);
	}

	public static Point operator *(Point a, int n) {
		return new Point(a.X * n, a.Y * n);
	}

	public static bool operator ==(Point a, Point b) {
		return a.X == b.X && a.Y == b.Y;
	}

	public static bool operator !=(Point a, Point b) {
		return !(a == b);
	}

	public override bool Equals(object o) {
		return o is Point && (Point)o == this;
	}

	public override int GetHashCode() {
		return X * 7919 + Y;
	}

	public override string ToString() {
		return "(" + X + "," + Y + ")";
	}
}
