/// <summary>
/// What a guild arena log entry records: mainUser attacked or defended against subUser, for value.
/// </summary>
public enum ArenaInfoType {
	Attack,
	Defend,
}

/// <summary>
/// Which side of the guild arena a log entry belongs to.
/// </summary>
public enum ArenaInfoGuild {
	Our,
	Enemy,
}
