/// <summary>
/// A unit in a saved stage.
/// </summary>
public class UnitSaveData {
	public int ID;
}
