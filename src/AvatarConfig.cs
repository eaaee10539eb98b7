using UnityEngine;

/// <summary>
/// An avatar unit's look: the ids of what its hands hold and the light it is drawn with (lower when
/// the unit has acted).
/// </summary>
public class AvatarConfig : MonoBehaviour {
	public int rightHand = -1;
	public int leftHand = -1;
	public float globalLighting = 1f;

	public void ChangeRightHand(int id) {
		rightHand = id;
	}

	public void ChangeLeftHand(int id) {
		leftHand = id;
	}

	public void SetGlobalLighting(float ga) {
		globalLighting = ga;
	}
}
