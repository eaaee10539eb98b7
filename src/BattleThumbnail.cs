using UnityEngine;

/// <summary>
/// The strip of the player's units: one thumbnail a unit, marked once it has acted or fallen.
/// </summary>
public class BattleThumbnail : MonoBehaviour {
	private static BattleThumbnail instance;

	void Awake() {
		instance = this;
	}

	private static UISprite Thumb(Unit u) {
		Transform t = instance.transform.Find("Thumb_" + u.name);
		if (t == null) {
			GameObject go = new GameObject("Thumb_" + u.name);
			go.transform.parent = instance.transform;
			return go.AddComponent<UISprite>();
		}
		return t.GetComponent<UISprite>();
	}

	public static void SetActive(Unit u, bool acted) {
		Thumb(u).spriteName = acted ? "thumb_acted" : "thumb_ready";
	}

	public static void Disable(Unit u) {
		if (u.Team == (int)GameState.Turn.Player) {
			Thumb(u).spriteName = "thumb_down";
		}
	}
}
