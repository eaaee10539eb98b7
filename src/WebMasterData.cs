/// <summary>
/// A piece of master data the server sends with the player's data at load time.
/// </summary>
public class WebMasterData {
}
