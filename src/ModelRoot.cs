/// <summary>
/// The unit preview's model: the unit of UnitID, and the weapon chosen for it in its hands.
/// </summary>
public class ModelRoot : ModelViewer {
	public int UnitID;

	public void ChangeModel(int unitID) {
		UnitID = unitID;
		Setup(unitID, true, true);
	}

	/// <summary>
	/// The weapon's models (WeaponSystem.GetWeaponModelName) in the model's main and other hand.
	/// </summary>
	public void ChangeModelEquip(WeaponDesignData weapon) {
		WeaponObject shown = new WeaponObject();
		shown.id = weapon.id;
		WeapenModelName models = ClientData.instance.weaponSystem.GetWeaponModelName(shown);
		foreach (WeaponSlot slot in charModel.GetComponentsInChildren<WeaponSlot>()) {
			slot.EquipWeapon(slot.isMainHand ? models.mainMoedl : models.subModel);
		}
	}
}
