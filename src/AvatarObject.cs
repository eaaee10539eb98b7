/// <summary>
/// A player's avatar as others see it: whose it is and the player's name.
/// </summary>
public class AvatarObject {
	public string UID { get; set; }
	public string name { get; set; }
}
