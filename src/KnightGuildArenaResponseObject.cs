/// <summary>
/// What a guild arena call gave back: success, whether it may be tried again (the server could not
/// be reached) and the message to show (a caption key).
/// </summary>
public class KnightGuildArenaResponseObject {
	public bool Success;
	public bool Retry;
	public string Message = string.Empty;

	public string ToMessage {
		get { return Caption.Get(Message); }
	}
}
