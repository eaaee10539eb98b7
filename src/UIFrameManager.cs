using UnityEngine;

/// <summary>
/// Lobby navigation by URL. A URL names a page by its path, "/homepage"; what follows the page's
/// path goes to the page as parameters, "/sortingpage/units" opens the page "/sortingpage" with
/// "units" as its third part.
/// </summary>
public class UIFrameManager {
	/// <summary>
	/// The page whose URL is the longest leading part of url, counted in whole path parts, among
	/// the lobby's pages, open or not; null when none is.
	/// </summary>
	public static UIFramePage GetPageFromURL(string url) {
		if (string.IsNullOrEmpty(url) || BaseLobbyMode.instance == null) {
			return null;
		}
		string[] wanted = Parts(url);
		UIFramePage best = null;
		int bestLength = 0;
		foreach (UIFramePage page in BaseLobbyMode.instance.GetComponentsInChildren<UIFramePage>(true)) {
			if (string.IsNullOrEmpty(page.URL)) {
				continue;
			}
			string[] own = Parts(page.URL);
			if (own.Length <= bestLength || own.Length > wanted.Length) {
				continue;
			}
			bool match = true;
			for (int i = 0; i < own.Length && match; i++) {
				match = own[i] == wanted[i];
			}
			if (match) {
				best = page;
				bestLength = own.Length;
			}
		}
		return best;
	}

	private static string[] Parts(string url) {
		return url.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Shows the page of the URL and opens it with the URL's parts.
	/// </summary>
	public static void GoURL(string url) {
		UIFramePage page = GetPageFromURL(url);
		if (page == null) {
			Debug.LogWarning("No page for URL " + url);
			return;
		}
		page.gameObject.SetActive(true);
		page.OnOpen(url.Split('/'));
	}

	/// <summary>
	/// Closes the page of the URL and hides it.
	/// </summary>
	public static void CloseURL(string url) {
		UIFramePage page = GetPageFromURL(url);
		if (page == null || !page.gameObject.activeSelf) {
			return;
		}
		page.OnClose();
		page.gameObject.SetActive(false);
	}

	/// <summary>
	/// An "error_..." result the server gave; one that says the player is unknown sends the game
	/// back to the title.
	/// </summary>
	public static void HandleError(string error) {
		Debug.LogWarning("Server error: " + error);
		if (error == "error_NoUser") {
			InitPrefab.Close();
			Application.LoadLevel("Title");
		}
	}
}
