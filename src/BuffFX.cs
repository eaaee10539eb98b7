using UnityEngine;

/// <summary>
/// A buff's effect object on a unit; closing it takes it away.
/// </summary>
public class BuffFX : MonoBehaviour {
	public void CloseBuff() {
		Destroy(gameObject);
	}
}
