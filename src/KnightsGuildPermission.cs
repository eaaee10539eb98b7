using System.Collections.Generic;

/// <summary>
/// What a guild job (Job: "president", "vice-president", "member") may do: the names of the guild
/// settings it may change and of the guild calls it may make.
/// </summary>
public class KnightsGuildPermission {
	public string Job { get; set; }
	public List<string> Actions { get; set; }
}
