using UnityEngine;

/// <summary>
/// The lobby's right-hand page: it shows the one child named by the URL's third part,
/// "/switchcontentpage/backpack/" shows "backpack", and hides the others.
/// </summary>
public class SwitchContentPage : UIFramePage {
	public override void OnOpen(string[] param) {
		string content = param.Length > 2 ? param[2] : string.Empty;
		foreach (Transform child in transform) {
			child.gameObject.SetActive(child.name == content);
		}
		base.OnOpen(param);
	}
}
