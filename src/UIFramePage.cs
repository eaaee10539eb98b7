using UnityEngine;

/// <summary>
/// A lobby page: UIFrameManager finds it by its URL, makes it active and calls OnOpen with the
/// URL's parts; closing calls OnClose and hides it. A page that a sorting page serves gets the
/// chosen key in sortingKey.
/// </summary>
public class UIFramePage : MonoBehaviour {
	public delegate void SendBack();

	public string URL;

	/// <summary>
	/// The URL that closes the page where it stands: the tab page that shows it, else its own.
	/// </summary>
	public string positionURL {
		get { return string.IsNullOrEmpty(location) ? URL : location; }
		set { location = value; }
	}
	private string location;

	/// <summary>
	/// The sort key the sorting page chose for this page.
	/// </summary>
	[HideInInspector]
	public string sortingKey;

	/// <summary>
	/// Called when this page closes, for the page that opened it.
	/// </summary>
	public SendBack Back;

	/// <summary>
	/// param is the URL split at '/': "/sortingpage/units" gives "", "sortingpage", "units".
	/// </summary>
	public virtual void OnOpen(string[] param) {
	}

	/// <summary>
	/// Closing hides the page.
	/// </summary>
	public virtual void OnClose() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The caption of sortingKey, as RefreshSortCap last made it, for the page's sort label.
	/// </summary>
	[HideInInspector]
	public string sortCap;

	/// <summary>
	/// Makes sortCap, the caption of sortingKey.
	/// </summary>
	public virtual void RefreshSortCap() {
		sortCap = Caption.Get(sortingKey);
	}
}
