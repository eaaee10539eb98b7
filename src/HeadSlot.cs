using UnityEngine;

/// <summary>
/// An avatar's head, drawn with the unit's light.
/// </summary>
public class HeadSlot : MonoBehaviour {
	public float globalLighting = 1f;

	public void SetGA(float ga) {
		globalLighting = ga;
	}
}
