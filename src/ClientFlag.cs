using UnityEngine;

/// <summary>
/// Small counters and switches kept on the device (PlayerPrefs), 0 until set.
/// </summary>
public class ClientFlag {
	public static int Get(string name) {
		return PlayerPrefs.GetInt("ClientFlag_" + name, 0);
	}

	public static void Set(string name, int value) {
		PlayerPrefs.SetInt("ClientFlag_" + name, value);
		PlayerPrefs.Save();
	}
}
