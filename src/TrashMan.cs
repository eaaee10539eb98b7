using UnityEngine;

/// <summary>
/// The battle's holder of passing things (action buttons, effects): there is one while a battle
/// runs; a retreat destroys it, and with it the action buttons can no longer be made.
/// </summary>
public class TrashMan : MonoBehaviour {
	public static TrashMan instance;

	void Awake() {
		instance = this;
	}
}
