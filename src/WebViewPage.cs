using UnityEngine;

/// <summary>
/// A web page shown inside the lobby. There is no browser here: it prints the address it would
/// show.
/// </summary>
public class WebViewPage : MonoBehaviour {
	public string currentURL = string.Empty;

	private EventDelegate.Callback onClose;

	public void OpenActivityDetail(string url) {
		OpenActivityDetail(url, null);
	}

	/// <summary>
	/// closed is called when the page is closed again.
	/// </summary>
	public void OpenActivityDetail(string url, EventDelegate.Callback closed) {
		currentURL = url;
		onClose = closed;
		Debug.Log("[WebView] " + url);
		gameObject.SetActive(true);
	}

	public void CloseActivityDetail() {
		currentURL = string.Empty;
		gameObject.SetActive(false);
		if (onClose != null) {
			EventDelegate.Callback closed = onClose;
			onClose = null;
			closed();
		}
	}
}
