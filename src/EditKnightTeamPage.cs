/// <summary>
/// The knights' team editing: which of the player's knight teams a change is for, the guild
/// dungeon's (GVE) or the guild arena's (GVG).
/// </summary>
public class EditKnightTeamPage : UIFramePage {
	public enum editMode {
		GVE,
		GVG,
	}
}
