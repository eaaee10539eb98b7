/// <summary>
/// How a stage is won or lost. Annihilate, Assassinate and OccupySpot are won; DefendSpot and
/// DefendVIP are lost when broken. Beyond them a stage is lost when the player's side has no unit
/// left or the turn limit passes.
/// </summary>
public enum QuestConditionType {
	/// <summary>Won when no enemy is left.</summary>
	Annihilate = 0,
	/// <summary>Won when the units of the listed ids have fallen.</summary>
	Assassinate = 1,
	/// <summary>Won when a unit of the player's side stands on one of the listed cells.</summary>
	OccupySpot = 2,
	/// <summary>Lost when an enemy stands on one of the listed cells.</summary>
	DefendSpot = 3,
	/// <summary>Lost when a unit of the listed ids falls.</summary>
	DefendVIP = 4,
}
