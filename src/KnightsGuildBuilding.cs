/// <summary>
/// A building of a knights guild: which static building (id) at which level (lv), and its own
/// number in the guild (building_id).
/// </summary>
public class KnightsGuildBuilding {
	public int building_id { get; set; }
	public int id { get; set; }
	public int lv { get; set; }
}
