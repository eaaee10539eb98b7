using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The map of the stage preview as the editor sees it, under TileRoot: a tile a cell ("t" and its
/// height, a PreviewGrid on it), the roads ("r"), the decorations and the tiles put in place of a
/// cell's own ("o" and the object's id). The cells' heights are the battle map's (MapContainer),
/// and the preview's cells show the battle's lit cells.
/// </summary>
public class MapPreviewContainer : MonoBehaviour {
	private static MapPreviewContainer instance;

	public Transform TileRoot;
	private List<PreviewGrid> cells = new List<PreviewGrid>();

	public static MapPreviewContainer GetInstance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public void Setup(QuestPreviewObject quest) {
		for (int x = 0; x < quest.width; x++) {
			for (int y = 0; y < quest.height; y++) {
				int i = x * quest.height + y;
				int h = quest.map != null && i < quest.map.Count ? quest.map[i] : 1;
				int element = quest.map_element != null && i < quest.map_element.Count ? quest.map_element[i] : 0;
				QuestPreviewObject.Decor rep = quest.replace_tiles != null ? quest.replace_tiles.Find(d => d.x == x && d.y == y) : null;
				if (h <= 0) {
					continue;
				}
				GameObject tile = rep != null ? Place(quest.theme, "Object/o" + rep.id, x, y, h, rep.dir) : Place(quest.theme, "t" + h, x, 0f, y, 270f, 0f);
				if (rep == null) {
					tile.name = "t" + h + "_" + x + "_" + y;
				}
				PreviewGrid g = tile.AddComponent<PreviewGrid>();
				g.pos = new Point(x, y);
				g.CanPass = element != 99;
				cells.Add(g);
				if (element != 0 && element != RoadPreviewGenerater.RoadElement && element != 99) {
					Place(quest.theme, "Object/o" + element, x, y, h, 6);
				}
			}
		}
		if (quest.map_decors != null) {
			foreach (QuestPreviewObject.Decor d in quest.map_decors) {
				Place(quest.theme, "Object/o" + d.id, d.x, d.y, quest.map[d.x * quest.height + d.y], d.dir);
			}
		}
		PlaceRoads(quest);
	}

	/// <summary>
	/// The road pieces of the road cells (RoadPreviewGenerater); a piece of one side has a model a
	/// quarter turn (r1_1 to r1_4).
	/// </summary>
	private void PlaceRoads(QuestPreviewObject quest) {
		int[] boxs = quest.map.ToArray();
		int[] elements = quest.map_element.ToArray();
		for (int x = 0; x < quest.width; x++) {
			for (int y = 0; y < quest.height; y++) {
				RoadPreviewGenerater.RoadAngle ra = RoadPreviewGenerater.GetRoadAngle(boxs, elements, quest.width, quest.height, y, x);
				if (ra != null) {
					int quarter = Mathf.RoundToInt(ra.angle / (Mathf.PI / 2f));
					bool turned = ra.type != RoadPreviewGenerater.RoadType.End;
					string path = "Object/road/r" + (int)ra.type + (turned ? string.Empty : "_" + (quarter + 1));
					Place(quest.theme, path, x, (boxs[x * quest.height + y] + 1) * 0.5f, y, 270f, turned ? quarter * 90f : 0f);
				}
			}
		}
	}

	/// <summary>
	/// An object of the theme on the cell's top (height level h), facing dir.
	/// </summary>
	private GameObject Place(string theme, string asset, int x, int y, int h, int dir) {
		return Place(theme, asset, x, (h + 1) * 0.5f, y, -90f, SceneController.RotationFromDir(dir));
	}

	private GameObject Place(string theme, string asset, float x, float height, float y, float pitch, float turn) {
		Object prefab = AssetManager.GetInstance().LoadAsset("Tiles/" + theme + "/" + asset, typeof(GameObject));
		GameObject go = Instantiate(prefab, new Vector3(x, height, y), Quaternion.Euler(pitch, turn, 0f)) as GameObject;
		go.transform.parent = TileRoot;
		return go;
	}

	public float GetGridHeight(Point p) {
		return MapContainer.GetInstance().GetGridHeight(p);
	}

	public bool IsValidGridPos(int x, int y) {
		return MapContainer.GetInstance().IsValidGridPos(new Point(x, y));
	}

	/// <summary>
	/// The preview's cells light as the battle's cells at their places do.
	/// </summary>
	void Update() {
		MapContainer map = MapContainer.GetInstance();
		foreach (PreviewGrid g in cells) {
			Grid battle = g != null ? map.GetGrid(g.pos) : null;
			if (battle != null && g.FXGridState != (PreviewGrid.FXState)battle.FXGridState) {
				g.FXGridState = (PreviewGrid.FXState)battle.FXGridState;
			}
		}
	}
}
