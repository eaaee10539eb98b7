using System.Collections.Generic;

/// <summary>
/// A unit class: how it moves (type) and the skill types it can equip.
/// </summary>
public class ClassObject {
	public int id { get; set; }
	public int type { get; set; }
	public List<int> skill { get; set; }
}
