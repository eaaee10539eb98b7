/// <summary>
/// A player's avatar as others see it: whose it is, the player's name and the avatar's looks
/// (class, face, hair, colours, gender).
/// </summary>
public class AvatarObject {
	public string UID { get; set; }
	public string name { get; set; }
	public int classID { get; set; }
	public int faceID { get; set; }
	public int hairID { get; set; }
	public int hairColorID { get; set; }
	public int skinColorID { get; set; }
	public int eyesColorID { get; set; }
	public int gender { get; set; }
}
