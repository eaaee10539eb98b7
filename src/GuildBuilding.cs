/// <summary>
/// A guild building's static data at one level: what kind it is, what it targets and its effect.
/// </summary>
public class GuildBuilding {
	public enum Type {
		None,
		Tactics,
		Element,
	}

	public int id { get; set; }
	public int lv { get; set; }
	public int type { get; set; }
	public int target1 { get; set; }
	public int parameter1 { get; set; }
}
