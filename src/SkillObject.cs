/// <summary>
/// A skill the player holds, as the server lists it.
/// </summary>
public class SkillObject {
	public int id { get; set; }
}
