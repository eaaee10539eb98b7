using UnityEngine;

/// <summary>
/// The scene's light: dimmed while a skill plays, back afterwards.
/// </summary>
public class FX {
	public static float SceneLight = 1f;

	public static void DarkScene(float seconds) {
		SceneLight = 0.4f;
	}

	public static void LightScene(float seconds) {
		SceneLight = 1f;
	}
}
