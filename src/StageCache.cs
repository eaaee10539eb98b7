using System.Collections.Generic;

/// <summary>
/// The server's note of a stage in progress, sent with the player's data: the chests of the stage,
/// in the order they are opened.
/// </summary>
public class StageCache {
	public List<DropItem> chest { get; set; }
}
