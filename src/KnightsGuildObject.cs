using System;
using System.Collections.Generic;

/// <summary>
/// A knights guild as the server lists it: its name and leader, members, join rules, standing,
/// notice board, icon and achievements.
/// </summary>
public class KnightsGuildObject {
	public string guildID { get; set; }
	public string name { get; set; }
	public string leaderID { get; set; }
	public int memberAmount { get; set; }
	public int maxMemberAmount { get; set; }
	/// <summary>
	/// What the guild aims at; the caption is "Directions" followed by it.
	/// </summary>
	public string direction { get; set; }
	/// <summary>
	/// How players join; the caption is "JoinMethods" followed by it.
	/// </summary>
	public string joinMethod { get; set; }
	public string hireBoard { get; set; }
	public bool isHiring { get; set; }
	public int rank { get; set; }
	public int level { get; set; }
	public int contribution { get; set; }
	public int activityPoint { get; set; }
	public string noticeBoard { get; set; }
	/// <summary>
	/// The unit whose portrait is the guild's icon.
	/// </summary>
	public int iconID { get; set; }
	public DateTime createdAt { get; set; }
	public AchievementActive[] achievements { get; set; }
}
