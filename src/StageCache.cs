/// <summary>
/// The server's note of a stage in progress, sent with the player's data.
/// </summary>
public class StageCache {
}
