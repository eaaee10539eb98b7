/// <summary>
/// One of the player's weapons as the server holds it.
/// </summary>
public class WeaponObject {
}
