/// <summary>
/// What founding a knights guild costs: an amount of a type ("gold", "item", "karma", "gem").
/// </summary>
public class KnightsGuildRequirements {
	public string type { get; set; }
	public int amount { get; set; }
}
