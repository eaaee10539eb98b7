/// <summary>
/// A gift box sold in the gem shop, from StaticData/GiftBox.txt: what it holds, each a type
/// ("gem", "item", "skill", "unit", "weapon"...), an id and an amount.
/// </summary>
public class GiftBoxContent {
	public class Content {
		public string type { get; set; }
		public int id { get; set; }
		public int amount { get; set; }
	}

	public int id { get; set; }
	public Content[] value { get; set; }
}
