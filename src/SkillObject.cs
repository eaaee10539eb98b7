/// <summary>
/// A skill the player holds, as the server lists it, and its level.
/// </summary>
public class SkillObject {
	public int id { get; set; }
	public int lv { get; set; }

	public int GetLv() {
		return lv;
	}
}
