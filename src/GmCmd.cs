/// <summary>
/// The developers' console commands that GM handles; none is a name that is not one of them.
/// </summary>
public enum GmCmd {
	none,
	weapons,
	equipments,
	unitcanequip,
	weaponexp,
	equip,
	sellweapon,
	selectweapon,
	expandwslot,
	reform,
	enchant,
	resetreform,
	weaponlock,
	revertenchant,
}
