/// <summary>
/// One row of StaticData/GuildLevelUp.txt: the guild points (exp) that end a guild level.
/// </summary>
public class KnightsGuildLevelUp {
	public int lv { get; set; }
	public int guild_exp { get; set; }
}
