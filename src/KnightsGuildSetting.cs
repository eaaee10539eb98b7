using System.Collections.Generic;

/// <summary>
/// The knights guilds' rules, from StaticData/GuildSetting.txt.
/// </summary>
public class KnightsGuildSetting {
	/// <summary>
	/// The levels from which the guilds open (enableLevel) and a guild may be founded (level), and
	/// the longest guild name.
	/// </summary>
	public class Restrict {
		public int enableLevel { get; set; }
		public int level { get; set; }
		public int nameLen { get; set; }
	}

	public Restrict Restricts { get; set; }
	public List<KnightsGuildRequirements> Requirements { get; set; }
	public List<KnightsGuildPermission> Permission { get; set; }
	public int ItemLimitPerPage { get; set; }
	/// <summary>
	/// How many members (and requests to join) a page of the guild's lists holds.
	/// </summary>
	public int ItemLimitPerMemberPage { get; set; }
	public int NoticeBoardTextLimit { get; set; }
	/// <summary>
	/// The longest self introduction of a member.
	/// </summary>
	public int MessageTextLimit { get; set; }
	/// <summary>
	/// Milliseconds between the building cards' turns of their info labels.
	/// </summary>
	public int PlayBuildingInfoTime { get; set; }
}
