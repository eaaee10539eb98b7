/// <summary>
/// The lobby root under the name the billing's own gem purchase (GameBiller.Purchase) knows it by,
/// with the loading panel shown over that purchase.
/// </summary>
public class LobbyMode : BaseLobbyMode {
	public static new LobbyMode instance {
		get { return BaseLobbyMode.instance as LobbyMode; }
	}

	public LoadingFreeze LoadingPanel;
}
