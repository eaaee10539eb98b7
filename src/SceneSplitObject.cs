using UnityEngine;

/// <summary>
/// A part of the lobby scene kept apart until a button first needs it: Init makes it active.
/// </summary>
public class SceneSplitObject : MonoBehaviour {
	public GameObject target;

	public void Init() {
		target.SetActive(true);
	}
}
