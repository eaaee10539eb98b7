using UnityEngine;

/// <summary>
/// An object that belongs on another one (a weapon on a hand in a cutscene): Attach puts it there.
/// </summary>
public class AttachedObject : MonoBehaviour {
	public Transform target;

	public void Attach() {
		if (target != null) {
			transform.parent = target;
			transform.localPosition = Vector3.zero;
		}
	}
}
