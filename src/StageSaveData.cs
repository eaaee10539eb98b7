using System.Collections.Generic;

/// <summary>
/// A stage saved in the middle: the units standing and the units fallen.
/// </summary>
public class StageSaveData {
	public List<UnitSaveData> Units = new List<UnitSaveData>();
	public List<UnitSaveData> DeadUnits = new List<UnitSaveData>();
}
