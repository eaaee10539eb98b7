using UnityEngine;

/// <summary>
/// How many of a weapon's slots are used of those its level has opened: "used/open".
/// </summary>
public class UIWeaponCount : MonoBehaviour {
	public UILabel numLabel;

	public void setNum(int open, int used) {
		numLabel.text = used + "/" + open;
	}
}
