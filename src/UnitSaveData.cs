/// <summary>
/// A unit in a saved stage: which, where, its HP and level, its side, how it decides (AI.AIType)
/// and whose it is.
/// </summary>
public class UnitSaveData {
	public int ID;
	public int x;
	public int y;
	public int HP;
	public int Lv = 1;
	public int Team;
	public int ai;
	public string owner;
}
