using UnityEngine;

/// <summary>
/// The numbers and words that pop up over units when they are hit, healed or missed: shown on the
/// unit's panel. Init gives the cameras of the field and of the UI that place them, and their size.
/// </summary>
public class Popup {
	public static Camera worldCamera;
	public static Camera uiCamera;
	public static int size = 1;

	public static void Init(Camera world, Camera ui, int popupSize) {
		worldCamera = world;
		uiCamera = ui;
		size = popupSize;
	}

	public static void Show(Unit u, string text) {
		if (u.panel != null) {
			u.panel.ShowPopup(text);
		}
	}
}
