/// <summary>
/// The server's reference to the player's avatar, sent with the player's data.
/// </summary>
public class AvatarRef {
}
