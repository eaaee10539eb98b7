using UnityEngine;

/// <summary>
/// Shifts a tile left as a form of pseudo-parallax. Very simple.
/// </summary>
public class ShiftTile : MonoBehaviour {
	
	private float x;
	public float vel = 1f;
	
	private void Start() {
		x = transform.position.x;
	}
	
	private void Update() {
		Vector3 pos = transform.position;
		// Offset runs 0 to just under 9 units at 3 units per second, then snaps back, looping
		// every 3 seconds; vel is not used here.
		pos.x = -((Time.time * 3f) % 9f) + x;
		transform.position = pos;
	}
}
