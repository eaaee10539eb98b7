using System.Collections.Generic;

/// <summary>
/// A post on the guild's chat board, with the poster's team (its leader first).
/// </summary>
public class GuildBoardMessage {
	public List<int> team { get; set; }
}
