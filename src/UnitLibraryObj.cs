/// <summary>
/// A unit the player has met, for the unit library.
/// </summary>
public class UnitLibraryObj {
	public int id { get; set; }
}
