/// <summary>
/// A skill the player holds, as the server lists it, with the level it has reached.
/// </summary>
public class SkillObject {
	public int id { get; set; }
	public int lv { get; set; }

	public int GetLv() {
		return lv;
	}
}
