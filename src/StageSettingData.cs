/// <summary>
/// The settings of a stage played by several players, handed from the lobby to the Stage scene
/// through QuestPassData.multiData.
/// </summary>
public class StageSettingData {
}
