/// <summary>
/// The models a weapon shows in a unit's main and off hand; special weapons use SPName for both.
/// </summary>
public class WeapenModelName {
	public const string SPName = "SP";

	public string mainMoedl = string.Empty;
	public string subModel = string.Empty;
}
