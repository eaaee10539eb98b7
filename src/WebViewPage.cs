using UnityEngine;

/// <summary>
/// A web page shown inside the lobby. There is no browser here: it prints the address it would
/// show.
/// </summary>
public class WebViewPage : MonoBehaviour {
	public string currentURL = string.Empty;

	public void OpenActivityDetail(string url) {
		currentURL = url;
		Debug.Log("[WebView] " + url);
		gameObject.SetActive(true);
	}

	public void CloseActivityDetail() {
		currentURL = string.Empty;
		gameObject.SetActive(false);
	}
}
