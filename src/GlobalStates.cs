/// <summary>
/// Which mode the game is in, and whether the tutorial is being played.
/// </summary>
public class GlobalStates {
	public enum Mode {
		InitMode,
		LobbyMode,
		StageMode,
		KightsGuildArenaMode,
	}

	public static Mode CurrentMode = Mode.InitMode;
	public static bool tutorial = false;
}
