/// <summary>
/// One thing a draw (or a bought unit) gave: its id, its kind (ObjectType's number), how many,
/// and for a weapon the uuid of the weapon made.
/// </summary>
public class LotteryResponseData {
	public int id { get; set; }
	public int type { get; set; }
	public int amount { get; set; }
	public string otherResult { get; set; }
}
