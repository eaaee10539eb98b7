using UnityEngine;

/// <summary>
/// Messages for the developers' overlay; they go to the log.
/// </summary>
public class DebugUI {
	public static void SendMsg(string msg) {
		Debug.Log(msg);
	}

	public static void SendWarningMsg(string msg) {
		Debug.LogWarning(msg);
	}

	public static void SendErrorMsg(string msg) {
		Debug.LogError(msg);
	}
}
