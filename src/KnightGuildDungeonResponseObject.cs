/// <summary>
/// What a guild dungeon call gave back: done once answered; ErrorCode 0 for success, else the
/// message to show (a caption key).
/// </summary>
public class KnightGuildDungeonResponseObject {
	public bool IsDone;
	public int ErrorCode;
	public string Message = string.Empty;

	public string ToMessage {
		get { return Caption.Get(Message); }
	}

	/// <summary>
	/// A failed call is error 1 with the server's text as the message.
	/// </summary>
	public void Read(ServerResponseObject SRO) {
		ErrorCode = SRO.IsFailed ? 1 : 0;
		Message = SRO.IsFailed ? SRO.Result : string.Empty;
		IsDone = true;
	}
}
