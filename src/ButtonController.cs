/*
 * Navigates the UI to goURL when the icon is clicked or, if useBackKey is set, when the back key
 * is pressed. A click opens the connecting page and sets the static _bump flag, which blocks every
 * ButtonController. A coroutine then waits briefly, initialises the optional scene proxy, releases
 * the flag, closes the current page if needed and opens the target. Depending on the target, the
 * connecting page is closed at once, one frame later, or not here at all.
 */
using UnityEngine;
using System.Collections;

public class ButtonController : MonoBehaviour
{
	public string goURL;
    public UIFramePage location;
    [SerializeField]
    bool useBackKey = false;

	public SceneSplitObject Proxy;

    private string[] URLStruct;
	
	/// <summary>
	/// Static, so one pending click locks out all buttons of this type, not only this one.
	/// </summary>
	private static bool _bump = false;
	
    void Start()
    {
        if (string.IsNullOrEmpty(goURL))
        {
            goURL = "/homepage";
        }
    }
    void Update()
    {
        // The back key acts only while no event runs, no lobby window is open, no click is
        // pending, and the Esc handler selects this object.
        if (useBackKey 
            && !EventMode.eventRunning 
            && EscKeyDownHandler.CheckEscKeyDownAndOnlyGoDo(gameObject) 
            && !BaseLobbyMode.instance.isWindowOpen() 
            && !_bump)
        {
            OnIconClick();
        }
    }

    void OnDisable()
    {
        EscKeyDownHandler.UnregisterDoEscKeyDownGo(gameObject);
    }

    public void OnEnable()
    {
        if (useBackKey)
        {
            EscKeyDownHandler.RegisterDoEscKeyDownGo(gameObject);
        }

		// Master data can switch this button on or off by its GameObject name; with no data or no
		// entry the state is left alone. Deactivating here runs OnDisable, which unregisters the
		// Esc handler again.
		ClientData.MasterDataSwitcher tMasterDataSwitcher = ClientData.GetMasterData();
		if( tMasterDataSwitcher == null || tMasterDataSwitcher.homeButtonSwitch == null )return;
		bool tObjSwitch = false;
		if( !tMasterDataSwitcher.homeButtonSwitch.TryGetValue( gameObject.name, out tObjSwitch ) )return;
		gameObject.SetActive( tObjSwitch );
    }

	IEnumerator _OnIconClick()
	{
		//wait for UI animation.
		yield return new WaitForSeconds( 0.4f );

		if( Proxy != null )
			Proxy.Init();

        //開啟圖鑑有時會有頁面延遲未開啟的問題 暫時先在Script增加一個短暫暫停
        yield return new WaitForSeconds(0.1f);

        //開啟場景、開啟頁面、關閉場景、關閉頁面
        _bump = false;
		// The click lock is released just before navigating, so another click can start while
		// pages open.
		GoQuest();

        //捲軸有點特別，會直接開啟Message 故直接判定不要檢查是否有無可用頁面
        if (goURL.Contains("selectally") || goURL.Contains("gachapage") || goURL.Contains("librarypage"))
        {
            yield break;
        }

        // For an unknown URL the connecting page is closed now. For pages listed in NoConnectPage
        // it is closed one frame later; other pages leave it open here.
        UIFramePage activePage = UIFrameManager.GetPageFromURL(goURL);
        if (activePage == null)
        {
            BaseLobbyMode.instance.CloseConnectingPage();
        }
        else if (NoConnectPage(goURL))
        {
            yield return null;
            BaseLobbyMode.instance.CloseConnectingPage();
        }
	}

    private bool NoConnectPage(string inputURL)
    {
        //Delay一段時間後 會查詢是否有可用頁面 如果沒有就不進行Delay
        if (inputURL.Contains("/homepage") ||
            inputURL.Contains("/sortingpage") ||
            inputURL.Contains("/systempage") ||
            inputURL.Contains("/unitdetailpage") ||
            inputURL.Contains("stage") ||
            inputURL.Contains("deploy") ||
            inputURL.Contains("/equipskillpage") ||
            inputURL.Contains("/knightrequirementmsg") ||
            inputURL.Equals("/backpackitempage/") ||
            inputURL.Contains("/equipweaponpage") ||
            inputURL.Contains("/filterpage"))
        {
            return true;
        }
        return false;
    }

    public void OnIconClick()
    {
        if (_bump) return;

        BaseLobbyMode.instance.OpenConnectingPage();
        _bump = true;

		// Started on the CoroutineHub instance rather than on this component, so the sequence does
		// not depend on this object staying active.
		CoroutineHub.GetInstance().StartCoroutine( _OnIconClick() );
    }

    private void GoQuest()
    {
		//在URL已經被開啟的情況下跳轉要關閉現在這個URL
        if (UIFrameManager.GetPageFromURL(goURL) != null && location != null)
        {
            UIFrameManager.CloseURL(location.URL);
            //特別技，為了解決 homepage和questpage的共用問題，強制關閉務必小組挑選
            if (goURL.Contains("homepage") && location.URL.Contains("questpage"))
            {
                UIFramePage cPage = UIFrameManager.GetPageFromURL("/changeteammatepage");
                if (cPage != null && cPage.gameObject.activeInHierarchy)
                    UIFrameManager.CloseURL( cPage.URL );
            }
        }
        ButtonSFX.ins.Open();
        UIFrameManager.GoURL(goURL);
    }

    /// <summary>
    /// Solve fullUrl to structure.
    /// E.g.   /rolepackagepage     
    ///          Struct[0]    ///         Struct[1] /rolepackagepage.
    /// </summary>
    /// <param name="fullUrl"></param>
    /// <returns></returns>
    public static string[] GetURLStruct(string fullUrl)
    {
        string[] URLStruct = null;

        if (!string.IsNullOrEmpty(fullUrl))
        {
            // For example, "/a/b" splits into {"", "a", "b"}, with the leading slash giving an
            // empty first element; null or empty input returns null.
            URLStruct = fullUrl.Split('/');
        }

        return URLStruct;
    }

    public void SetGoURL(string url)
    {
        goURL = url;
    }

    public void CloseSelf()
    {
        if (location != null)
        {
            UIFrameManager.CloseURL(location.URL);
        }
    }
}
