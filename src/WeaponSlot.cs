using UnityEngine;

/// <summary>
/// A hand of a unit's model that holds a weapon model: the main hand or the other one. It is drawn
/// with the unit's light.
/// </summary>
public class WeaponSlot : MonoBehaviour {
	public bool isMainHand = true;
	public string model = string.Empty;
	public float globalLighting = 1f;

	public void EquipWeapon(string weaponModel) {
		model = weaponModel;
	}

	public void SetGA(float ga) {
		globalLighting = ga;
	}
}
