/// <summary>
/// The server's reference to the player's account, sent with the player's data.
/// </summary>
public class UserRef {
}
