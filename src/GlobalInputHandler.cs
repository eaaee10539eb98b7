using UnityEngine;

/// <summary>
/// The input manager: one object, kept across scenes, made when a mode starts.
/// </summary>
public class GlobalInputHandler : MonoBehaviour {
	private static GlobalInputHandler instance;

	public static GlobalInputHandler GetInstance() {
		if (instance == null) {
			GameObject go = new GameObject("GlobalInputHandler");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<GlobalInputHandler>();
		}
		return instance;
	}
}
