using UnityEngine;

/// <summary>
/// The road piece of a map cell in the stage preview: a cell whose element is a road (1) joins the
/// road cells beside it at the same height, and the sides it joins give the piece and its turn.
/// </summary>
public class RoadPreviewGenerater {
	public const int RoadElement = 1;

	/// <summary>
	/// The pieces by the number and places of the sides joined: none, one (a model a quarter
	/// turn), two in a line, two at a corner, three, four.
	/// </summary>
	public enum RoadType {
		Single,
		End,
		Straight,
		Corner,
		Tee,
		Cross,
	}

	/// <summary>
	/// A road piece and its turn in radians (a quarter turn a side: +x, +z, -x, -z).
	/// </summary>
	public class RoadAngle {
		public RoadType type;
		public float angle;
	}

	private static readonly int[] dx = { 1, 0, -1, 0 };
	private static readonly int[] dz = { 0, 1, 0, -1 };

	/// <summary>
	/// The piece of cell (x, z), given the heights (boxs) and elements (replaces) of the cells
	/// column by column (index z + x * height); null when the cell holds no road.
	/// </summary>
	public static RoadAngle GetRoadAngle(int[] boxs, int[] replaces, int width, int height, int z, int x) {
		int i = z + x * height;
		if (replaces[i] != RoadElement || boxs[i] <= 0) {
			return null;
		}
		bool[] joined = new bool[4];
		int count = 0;
		for (int side = 0; side < 4; side++) {
			int nx = x + dx[side];
			int nz = z + dz[side];
			int n = nz + nx * height;
			joined[side] = nx >= 0 && nz >= 0 && nx < width && nz < height && replaces[n] == RoadElement && boxs[n] == boxs[i];
			if (joined[side]) {
				count++;
			}
		}
		RoadAngle ra = new RoadAngle();
		int first = System.Array.IndexOf(joined, true);
		switch (count) {
		case 0:
			ra.type = RoadType.Single;
			break;
		case 1:
			ra.type = RoadType.End;
			ra.angle = first;
			break;
		case 2:
			ra.type = joined[(first + 2) % 4] ? RoadType.Straight : RoadType.Corner;
			// A corner turns to the first of its two sides counterclockwise: -z and +x (sides 3
			// and 0) give 3.
			ra.angle = ra.type == RoadType.Straight ? first : (joined[(first + 1) % 4] ? first : 3);
			break;
		case 3:
			ra.type = RoadType.Tee;
			ra.angle = (System.Array.IndexOf(joined, false) + 2) % 4;
			break;
		default:
			ra.type = RoadType.Cross;
			break;
		}
		ra.angle *= Mathf.PI / 2f;
		return ra;
	}
}
