using System.Collections.Generic;

/// <summary>
/// The settings of a stage played by several players, handed from the lobby to the Stage scene
/// through QuestPassData.multiData.
/// </summary>
public class StageSettingData {
	public int areaID;
	public int stageID;
	/// <summary>
	/// The seed of the battle's random numbers (BattleLogic.InitRTable).
	/// </summary>
	public int seed;
	public List<int> unitIDs = new List<int>();
	/// <summary>
	/// The battle's steps as they were played.
	/// </summary>
	public List<StageCommand> commands = new List<StageCommand>();
}
