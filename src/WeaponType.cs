/// <summary>
/// A weapon's kind, the design table's "type". The tens give the hand label (WeaponLabel) that
/// the backpack's tabs list, the units its kind within that label.
/// </summary>
public enum WeaponType {
	Sword = 11,
	Mace = 12,
	Katana = 21,
	GreatSword = 31,
	Bow = 41,
	Special = 51,
}

/// <summary>
/// How a weapon is held, the design table's "label"; NONE stands for every label.
/// </summary>
public enum WeaponLabel {
	NONE = 0,
	WithShield = 1,
	OneHand = 2,
	Hands = 3,
	Shoot = 4,
	Special = 5,
}
