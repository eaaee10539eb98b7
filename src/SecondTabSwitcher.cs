using UnityEngine;

/// <summary>
/// The second row of tabs inside a page: three tabs, A, B and C; the one that is on is chosen.
/// </summary>
public class SecondTabSwitcher : MonoBehaviour {
	public UIToggle tabA;
	public UIToggle tabB;
	public UIToggle tabC;

	/// <summary>
	/// The chosen tab's place, 0 for A to 2 for C; a page of teams shows that team.
	/// </summary>
	public int GetTeamIdx() {
		return tabC.value ? 2 : tabB.value ? 1 : 0;
	}
}
