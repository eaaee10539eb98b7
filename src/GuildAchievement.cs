/// <summary>
/// A guild achievement from StaticData/GuildAchievement.txt; type1 is the theme it is listed under.
/// </summary>
public class GuildAchievement {
	public int id { get; set; }
	public int type1 { get; set; }
}
