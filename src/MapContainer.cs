using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle map of the Stage scene: one Grid a cell, under TileRoot, built from the quest's map.
/// The quest lists the cells column by column (x = i / height, y = i % height): map holds their
/// heights in half units, map_element their kind (99 a cell that can't be passed).
/// </summary>
public class MapContainer : MonoBehaviour {
	private static MapContainer instance;

	public Transform TileRoot;
	public Grid[,] Grids = new Grid[0, 0];

	public static MapContainer GetInstance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public void Setup(QuestObject quest) {
		Grids = new Grid[quest.width, quest.height];
		for (int x = 0; x < quest.width; x++) {
			for (int y = 0; y < quest.height; y++) {
				int i = x * quest.height + y;
				GameObject go = new GameObject("Grid_" + x + "_" + y);
				go.transform.parent = TileRoot;
				Grid g = go.AddComponent<Grid>();
				g.pos = new Point(x, y);
				g.Height = (quest.map != null && i < quest.map.Count ? quest.map[i] : 1) * 0.5f;
				g.CanPass = quest.map_element == null || i >= quest.map_element.Count || quest.map_element[i] != 99;
				go.transform.position = new Vector3(x, g.Height, y);
				Grids[x, y] = g;
			}
		}
	}

	public bool IsValidGridPos(Point p) {
		return p.X >= 0 && p.Y >= 0 && p.X < Grids.GetLength(0) && p.Y < Grids.GetLength(1);
	}

	public Grid GetGrid(Point p) {
		return IsValidGridPos(p) ? Grids[p.X, p.Y] : null;
	}

	/// <summary>
	/// 0 off the map.
	/// </summary>
	public float GetGridHeight(Point p) {
		return IsValidGridPos(p) ? Grids[p.X, p.Y].Height : 0f;
	}

	/// <summary>
	/// A cell a unit can stand on: on the map and passable.
	/// </summary>
	public bool IsStandable(int x, int y) {
		Point p = new Point(x, y);
		return IsValidGridPos(p) && Grids[x, y].CanPass;
	}

	/// <summary>
	/// The cell's surface.
	/// </summary>
	public Vector3 GetPosRaw(Point p) {
		return new Vector3(p.X, GetGridHeight(p), p.Y);
	}

	/// <summary>
	/// The cell's surface, or the top of the prop standing on it.
	/// </summary>
	public Vector3 GetPosWithProp(Point p) {
		Unit prop = SceneController.GetInstance().GetProp(p);
		return GetPosRaw(p) + new Vector3(0f, prop != null ? prop.Height : 0f, 0f);
	}

	/// <summary>
	/// Places the object of a zone (objId of the theme's props) on a cell, under parent.
	/// </summary>
	public GameObject PlaceSceneBuffProp(string theme, int objId, int x, int y, Transform parent, float height) {
		GameObject go = Instantiate(SceneController.GetInstance().GetVFXPrefab(theme + "/" + objId)) as GameObject;
		go.name = theme + "_" + objId;
		go.transform.parent = parent;
		go.transform.position = new Vector3(x, height, y);
		return go;
	}
}
