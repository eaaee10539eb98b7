/// <summary>
/// The page of the knights guild's teams: which kind of the guild's battles a team is edited for.
/// </summary>
public class EditKnightTeamPage : UIFramePage {
	public enum editMode {
		GVE,
	}
}
