using System.Collections.Generic;

/// <summary>
/// A stage saved in the middle: the turn, the units standing and the units fallen.
/// </summary>
public class StageSaveData {
	public int turn = 1;
	public List<UnitSaveData> Units = new List<UnitSaveData>();
	public List<UnitSaveData> DeadUnits = new List<UnitSaveData>();
}
