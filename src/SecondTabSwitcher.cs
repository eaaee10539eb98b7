using UnityEngine;

/// <summary>
/// The second row of tabs inside a page.
/// </summary>
public class SecondTabSwitcher : MonoBehaviour {
	/// <summary>
	/// The tab marked as chosen, 0 for A.
	/// </summary>
	public int selected;

	public void selectTabA() { selected = 0; }
	public void selectTabB() { selected = 1; }
	public void selectTabC() { selected = 2; }
}
