/// <summary>
/// A product of the gem shop as the server describes it: what it gives (items, and firstTime on
/// the first purchase), for a gift box its title and icon, the ticks left of its sale (-1: no
/// end); money and moneyStr are the store's price, filled in by GameBiller.
/// </summary>
public class GameBillerRecord {
	/// <summary>
	/// One thing given: its type, how many, and for a gift box the box's id.
	/// </summary>
	public class Content {
		public string type { get; set; }
		public int amount { get; set; }
		public int value { get; set; }
	}

	public Content[] items { get; set; }
	public Content[] firstTime { get; set; }
	public string title { get; set; }
	public int icon { get; set; }
	public long timeLeft { get; set; }
	public float money { get; set; }
	public string moneyStr { get; set; }
}
