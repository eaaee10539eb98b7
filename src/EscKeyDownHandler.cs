using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The back key goes to the object registered last (the one on top); the others ignore it.
/// </summary>
public class EscKeyDownHandler {
	private static List<GameObject> registered = new List<GameObject>();

	public static void RegisterDoEscKeyDownGo(GameObject go) {
		registered.Remove(go);
		registered.Add(go);
	}

	public static void UnregisterDoEscKeyDownGo(GameObject go) {
		registered.Remove(go);
	}

	/// <summary>
	/// True when the back key went down this frame and go is on top.
	/// </summary>
	public static bool CheckEscKeyDownAndOnlyGoDo(GameObject go) {
		return Input.GetKeyDown(KeyCode.Escape) && registered.Count > 0 && registered[registered.Count - 1] == go;
	}
}
