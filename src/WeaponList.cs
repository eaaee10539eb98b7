/// <summary>
/// The unit preview's weapon list: the weapons the current unit can hold; a click on one shows it
/// on the unit.
/// </summary>
public class WeaponList : PreviewListPanel {
	public void createSkillChild(WeaponDesignData weapon) {
		UIEventListener.Get(AddItem(weapon.name, weapon.name)).onClick = delegate {
			PreviewMode.instance.changeWeapon(weapon);
		};
	}

	public void updateList() {
		Reposition();
	}
}
