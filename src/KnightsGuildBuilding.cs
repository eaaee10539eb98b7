using System.Collections.Generic;

/// <summary>
/// A building of a knights guild: which static building row (id) at which level (lv), its own
/// number in the guild (building_id), and what the members have donated toward the next level.
/// </summary>
public class KnightsGuildBuilding {
	/// <summary>
	/// A donated material: its type ("gold", "item"...), id and how many.
	/// </summary>
	public class Resource {
		public string type { get; set; }
		public int id { get; set; }
		public int num { get; set; }
	}

	public int building_id { get; set; }
	public int id { get; set; }
	public int lv { get; set; }
	public List<Resource> resource { get; set; }
}
