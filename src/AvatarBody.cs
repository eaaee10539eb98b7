using UnityEngine;

/// <summary>
/// A part of an avatar's body, drawn with the unit's light.
/// </summary>
public class AvatarBody : MonoBehaviour {
	public float globalLighting = 1f;

	public void SetGA(float ga) {
		globalLighting = ga;
	}
}
