/// <summary>
/// A stack the player holds: an item or skill id and how many.
/// </summary>
public class ObjectContainer {
	public int id { get; set; }
	public int num { get; set; }
}
