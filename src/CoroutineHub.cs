using UnityEngine;

/// <summary>
/// Runs coroutines that must outlive the object that starts them: one object, kept across scenes.
/// </summary>
public class CoroutineHub : MonoBehaviour {
	private static CoroutineHub instance;

	public static CoroutineHub GetInstance() {
		if (instance == null) {
			GameObject go = new GameObject("CoroutineHub");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<CoroutineHub>();
		}
		return instance;
	}
}
