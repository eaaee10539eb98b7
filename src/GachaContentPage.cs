/// <summary>
/// The gacha page, with its web view for the offers' details.
/// </summary>
public class GachaContentPage : UIFramePage {
	public WebViewPage webView;
}
