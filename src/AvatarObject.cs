/// <summary>
/// A player's avatar as others see it: the name the player goes by.
/// </summary>
public class AvatarObject {
	public string name { get; set; }
}
