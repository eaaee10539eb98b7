/// <summary>
/// A chest's content: an item (its id) and how many.
/// </summary>
public class DropItem {
	public int id { get; set; }
	public int num { get; set; }

	/// <summary>
	/// The item's rarity; 0 for an unknown item.
	/// </summary>
	public int GetRarity() {
		Item item = Item.getItemById(id);
		return item != null ? item.rare : 0;
	}
}
