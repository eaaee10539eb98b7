/// <summary>
/// What a server call gave back: the result text, or why it failed.
/// </summary>
public class ServerResponseObject {
	/// <summary>
	/// The reply's text: the result on success, the error message on failure. A game rule the
	/// server refuses comes back as a success whose text starts with "error".
	/// </summary>
	public string Result = string.Empty;

	/// <summary>
	/// The call did not succeed: the server could not be reached or refused the request.
	/// </summary>
	public bool IsFailed;

	/// <summary>
	/// The server could not be reached at all.
	/// </summary>
	public bool IsDisconnect;
}
