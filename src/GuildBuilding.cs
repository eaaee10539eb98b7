/// <summary>
/// A guild building's static data at one level (a row of StaticData/GuildBuilding.txt): which
/// building (building_id) at which level, its name and look, what kind it is (type), what it
/// targets and its effect, whether that level can be reached (available) and the building used
/// (click_on), and what the level asks: up to three materials (type "0" for none) and two
/// conditions (type 0 for none).
/// </summary>
public class GuildBuilding {
	/// <summary>
	/// The kinds whose effect a battle reads: a bonus to a skill type's power, or to an element's.
	/// </summary>
	public enum Type {
		None,
		Tactics = 2,
		Element = 3,
	}

	public int id { get; set; }
	public int building_id { get; set; }
	public int lv { get; set; }
	public string name { get; set; }
	public string Look { get; set; }
	public int type { get; set; }
	public int target1 { get; set; }
	public int parameter1 { get; set; }
	public int available { get; set; }
	public int click_on { get; set; }
	public string Material1_Type { get; set; }
	public int Material1 { get; set; }
	public int Material1_num { get; set; }
	public string Material2_Type { get; set; }
	public int Material2 { get; set; }
	public int Material2_num { get; set; }
	public string Material3_Type { get; set; }
	public int Material3 { get; set; }
	public int Material3_num { get; set; }
	public int Condition1_Type { get; set; }
	public int Condition1_p1 { get; set; }
	public int Condition1_p2 { get; set; }
	public int Condition2_Type { get; set; }
	public int Condition2_p1 { get; set; }
	public int Condition2_p2 { get; set; }
}
