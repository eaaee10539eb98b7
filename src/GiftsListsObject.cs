/// <summary>
/// A gift in the player's inbox: its id, what it holds (type "item", "skill", "gold", "gem", "unit"
/// or "weapon", the id as value, and the amount), its message and its sender.
/// </summary>
public class GiftsListsObject {
	public class Gift {
		public string type { get; set; }
		public int value { get; set; }
		public int amount { get; set; }
	}

	public string giftID { get; set; }
	public Gift gift { get; set; }
	public string message { get; set; }
	public string from { get; set; }
}
