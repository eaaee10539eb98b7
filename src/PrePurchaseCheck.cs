/// <summary>
/// The server's answer whether a gem purchase may go on.
/// </summary>
public class PrePurchaseCheck {
	public bool ok;
}
