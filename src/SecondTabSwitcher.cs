using UnityEngine;

/// <summary>
/// The second row of tabs inside a page: tabs A, B and C, one of them chosen.
/// </summary>
public class SecondTabSwitcher : MonoBehaviour {
	/// <summary>
	/// The tab marked as chosen, 0 for A.
	/// </summary>
	public int selected;

	public void selectTabA() { selected = 0; }
	public void selectTabB() { selected = 1; }
	public void selectTabC() { selected = 2; }

	/// <summary>
	/// The chosen tab's place; a page of teams shows that team.
	/// </summary>
	public int GetTeamIdx() {
		return selected;
	}
}
