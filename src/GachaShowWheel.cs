using UnityEngine;

/// <summary>
/// The gacha page's wheel model, hidden while a dialog or a web page is over the page.
/// </summary>
public class GachaShowWheel : MonoBehaviour {
	public void OpenModel() {
		gameObject.SetActive(true);
	}

	public void CloseModel() {
		gameObject.SetActive(false);
	}
}
