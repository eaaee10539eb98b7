/// <summary>
/// A guild achievement from StaticData/GuildAchievement.txt; type1 is the theme it is listed under, name its caption key.
/// </summary>
public class GuildAchievement {
	public int id { get; set; }
	public int type1 { get; set; }
	public string name { get; set; }
}
