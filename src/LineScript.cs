using UnityEngine;

/// <summary>
/// A unit's spoken line in battle, with the unit's face.
/// </summary>
public class LineScript : MonoBehaviour {
	private static LineScript instance;
	public UILabel LineLabel;
	public UISprite Face;

	void Awake() {
		instance = this;
		gameObject.SetActive(false);
	}

	public static void Show(int unitID, string line) {
		instance.Face.spriteName = "face_" + unitID;
		instance.LineLabel.text = line;
		instance.gameObject.SetActive(true);
	}

	public static void Close() {
		instance.gameObject.SetActive(false);
	}
}
