using UnityEngine;

/// <summary>
/// The clickable marker over a cell (x, z) of the stage preview editor; a click on it hands the
/// cell to onClicked.
/// </summary>
public class SelectCube : MonoBehaviour {
	public delegate void ClickAction(int x, int z);
	public event ClickAction onClicked;
	public int x;
	public int z;

	void OnClick() {
		if (onClicked != null) {
			onClicked(x, z);
		}
	}
}
