using UnityEngine;

/// <summary>
/// The battle's camera: it looks at a point from its offset, zooms by field of view (0 back to its
/// own) and shakes for a moment when a hit lands.
/// </summary>
public class CameraMovement : MonoBehaviour {
	public Vector3 offset = new Vector3(-6f, 8f, -6f);
	public float OriginalFoV = 30f;
	public Vector3 target;
	private float shakeUntil;

	public void LookAt(Vector3 pos, bool smooth = true) {
		target = pos;
		transform.position = pos + offset;
	}

	public void Zoom(float fov) {
		GetComponent<Camera>().fieldOfView = fov > 0f ? fov : OriginalFoV;
	}

	public void Shake() {
		shakeUntil = Time.time + 0.3f;
	}

	void LateUpdate() {
		transform.position = target + offset + (Time.time < shakeUntil ? Random.insideUnitSphere * 0.1f : Vector3.zero);
	}
}
