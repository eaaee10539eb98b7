/// <summary>
/// The knights guilds' rules, from StaticData/GuildSetting.txt.
/// </summary>
public class KnightsGuildSetting {
	public KnightsGuildRequirements Restricts { get; set; }
}
