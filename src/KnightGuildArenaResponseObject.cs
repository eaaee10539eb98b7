/// <summary>
/// What a guild arena call gave back: success, whether it may be tried again (the server could not
/// be reached) and the message to show (a caption key); done once answered, with what the call
/// read (Args), and whether the arena's data was read again (ReloadData).
/// </summary>
public class KnightGuildArenaResponseObject {
	public bool Success;
	public bool Retry;
	public string Message = string.Empty;
	public bool IsDone;
	public bool ReloadData;
	public object[] Args = new object[0];

	public string ToMessage {
		get { return Caption.Get(Message); }
	}

	/// <summary>
	/// The call's outcome: a failed call's text is the message; done.
	/// </summary>
	public void Read(ServerResponseObject SRO, params object[] args) {
		Success = !SRO.IsFailed;
		Retry = SRO.IsDisconnect;
		Message = SRO.Result;
		Args = args;
		IsDone = true;
	}
}
