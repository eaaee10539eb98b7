using System.Collections.Generic;

/// <summary>
/// A post on the players' board, with the poster's team (its leader first).
/// </summary>
public class ChatPostObject {
	public List<int> team { get; set; }
}
