/// <summary>
/// The player's raid points, as the server sends them with the player's data.
/// </summary>
public class RaidPoint {
}
