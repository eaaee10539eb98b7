/// <summary>
/// What kind of goods a shop entry sells, numbered as the server numbers them (as ObjectType,
/// and a pack of goods as 8).
/// </summary>
public enum ShopItemType {
	Unit = 0,
	Skill = 1,
	Item = 2,
	Weapon = 3,
	Gold = 5,
	Gem = 6,
	Pack = 8,
}
