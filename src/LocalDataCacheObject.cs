/// <summary>
/// The login kept on the device in "userDataCache": the player's id for the server calls and the
/// public id shown on the title.
/// </summary>
public class LocalDataCacheObject {
	public string seqID { get; set; }
	public string publicID { get; set; }
}
