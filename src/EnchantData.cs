/// <summary>
/// One enchant slot of a weapon: the attribute type it adds to and how much.
/// </summary>
public class EnchantData {
	public int type { get; set; }
	public int value { get; set; }
}
