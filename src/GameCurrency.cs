/// <summary>
/// What a price is paid in: gold, gems, karma (the karma shop's event points) or respect points.
/// </summary>
public enum GameCurrency {
	Gold,
	Gem,
	Karma,
	RespectPoint,
}
