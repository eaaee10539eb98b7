/// <summary>
/// What the knights guilds ask of a player: the level from which they open.
/// </summary>
public class KnightsGuildRequirements {
	public int enableLevel { get; set; }
}
