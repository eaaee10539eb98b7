using UnityEngine;

/// <summary>
/// A hand of a unit's model that holds a weapon model: the main hand or the other one. It is drawn
/// with the unit's light.
/// </summary>
public class WeaponSlot : MonoBehaviour {
	public bool isMainHand;
	public float globalLighting = 1f;
	private GameObject weaponModel;

	public void SetGA(float ga) {
		globalLighting = ga;
	}

	/// <summary>
	/// Puts the weapon model of that name in this hand (the art is not here: a blank object named
	/// after it); an empty name leaves the hand empty.
	/// </summary>
	public void EquipWeapon(string modelName) {
		if (weaponModel != null) {
			Destroy(weaponModel);
		}
		weaponModel = null;
		if (!string.IsNullOrEmpty(modelName)) {
			weaponModel = new GameObject(modelName);
			weaponModel.transform.parent = transform;
		}
	}
}
