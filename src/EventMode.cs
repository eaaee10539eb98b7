using UnityEngine;

/// <summary>
/// The event (story scene) player; while one runs, the lobby's back key is off.
/// </summary>
public class EventMode : MonoBehaviour {
	public static bool eventRunning = false;
}
