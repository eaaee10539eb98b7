/*
 * Displays one activity entry and routes a tap on it. Setup reads the entry's URL: a URL starting
 * with '/' is treated as an in-app page address opened through UIFrameManager, and any other
 * non-empty URL opens in the parent home page's web view.
 */
using UnityEngine;

public class ActivityCard : MonoBehaviour
{
    [HideInInspector]
    public HomePage    mParent;
    [HideInInspector]
    public int         cardIdx;
    public UILabel     contentLabel;
    public UITexture   banner;
    public ActivityInfo    bannerData;

	public GameObject	MoreGO	= null;
	
	private bool	useMore		= false;
	private bool	useBanner	= false;
	
	private static int fakeCount = -1;
	
    private string infoURL;
    
	void Start () 
    {
	}
	
	void Update () 
    {
	}

    public void Setup(ActivityInfo info)
    {
        bannerData = info;
        // A null info turns off the web-view route and leaves the other flag and label from the
        // previous Setup in place.
        if (info == null)
        {
            useMore = false;
            return;
        }
        
		useMore		= false;
		useBanner	= false;
		
        // An empty URL leaves both flags false, so neither tap route does anything; a leading '/'
        // sets useBanner, and any other first character sets useMore.
        if (!string.IsNullOrEmpty(info.URL))
        {
            infoURL = info.URL;
            if (info.URL[0]=='/')
            {
                useBanner = true;
            }
            else
            {
                useMore = true;
            }
        }
		
		contentLabel.text = info.content;
    }
	
    public void OpenWebViewForMore()
    {
		//網址在URL的情況下
        if (mParent != null && useMore)
        {
            ButtonSFX.ins.Open();
            // When AppendUID is set, the current user's UID is joined straight onto the end of the
            // URL, with no separator added here.
            string _URL = bannerData.URL + (bannerData.AppendUID ? ClientData.instance.UserData.UID : string.Empty);
            mParent.webView.OpenActivityDetail(_URL);
        }
		else if (useBanner)
		{
			//直接URL跳轉即可
			GoDirectly();
		}
    }

    public void GoDirectly()
    {
        if (!string.IsNullOrEmpty(infoURL) && useBanner)
        {
			//直接被切換URL後開啟這個頁面
            ButtonSFX.ins.Open();
            UIFrameManager.GoURL(infoURL);
			
            // After the in-app jump, the lobby's home page is closed as well.
            BaseLobbyMode.instance.CloseHomePage();
        }
    }
}
