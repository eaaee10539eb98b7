using System.Collections.Generic;

/// <summary>
/// A post on the players' board, with the poster's team (its leader first).
/// </summary>
public class ChatPostObject {
	public string userID { get; set; }
	public string name { get; set; }
	public string msg { get; set; }
	public int lv { get; set; }
	public AvatarObject avatarInfo { get; set; }
	public string createdAt { get; set; }
	public List<int> team { get; set; }
}
