/// <summary>
/// A web view framed inside a page (the gem shop's card page); shown or hidden with the page.
/// </summary>
public class WebViewFrame : WebViewPage {
	/// <summary>
	/// Shows or hides the frame; clear also drops the address it showed.
	/// </summary>
	public void SetVisibility(bool visible, bool clear) {
		if (clear) {
			currentURL = string.Empty;
		}
		gameObject.SetActive(visible);
	}
}
