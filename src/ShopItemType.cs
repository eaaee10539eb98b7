/// <summary>
/// What kind of goods a shop entry sells.
/// </summary>
public enum ShopItemType {
	Item,
	Skill,
}
