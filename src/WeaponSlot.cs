using UnityEngine;

/// <summary>
/// A hand of a unit's model that holds a weapon model: the main hand or the other one.
/// </summary>
public class WeaponSlot : MonoBehaviour {
	public bool isMainHand;
	private GameObject weaponModel;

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
