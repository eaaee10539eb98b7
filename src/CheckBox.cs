using UnityEngine;

/// <summary>
/// A box that a click checks or unchecks; its check mark shows while it is checked.
/// </summary>
public class CheckBox : MonoBehaviour {
	public GameObject checkMark;

	public bool IsChecked {
		get { return checkMark.activeSelf; }
		set { checkMark.SetActive(value); }
	}

	void OnClick() {
		IsChecked = !IsChecked;
	}
}
