/*
 * Title screen. On start it fades in, checks the game version against the server, preloads assets,
 * and then shows the logo and the touch button. UpdateProcess drives this sequence and polls flags
 * that DownloadClientInfo sets, so the server info is present before the version check reads
 * ClientData.instance.clientInfo. Go chooses between the tutorial and the normal opening, and
 * Going switches scenes after the fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InitMode : MonoBehaviour
{

	public static InitMode instance_;
	
    public GameObject LogoObject;
	public GameObject TouchObject;
	public GameObject ServiceObject;
	public Window UpdateWindowObject;
	public Transition TransitionObject;
	/// <summary>
	/// Registers the first instance and clears the cached beta code and transfer ID each time the
	/// title is entered. The service button stays hidden until a saved player ID is found.
	/// </summary>
	void OnEnable()
    {
        if (instance_ == null)     instance_ = this;
        GlobalStates.CurrentMode = GlobalStates.Mode.InitMode;
        ClientData.instance.cacheBetaCode = string.Empty;
        ClientData.instance.TransferID = string.Empty;
        ServiceObject.SetActive(false);
    }

	// Use this for initialization
	void Start ()
    {
		// FB
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			// When the SDK is not yet initialized, activation runs from the init callback instead.
			Facebook.InitDelegate del = delegate() { FB.ActivateApp(); };
			FB.Init(del);
		}
		// The event is logged only if initialization had already finished at this point.
		if (FB.IsInitialized)
			FB.AppEvents.LogEvent("Title Mode");
		
		// 入力管理
		GlobalInputHandler.GetInstance();

		TransitionObject.FadeIn(false, 0.35f);
        LogoObject.SetActive(false);
		TouchObject.SetActive(false);

		UpdateWindowObject.gameObject.SetActive(false);

		StartCoroutine(UpdateProcess());
	}
	
	// Update is called once per frame
	void Update ()
    {

	}

	// タッチ
	public void Go()
	{
		print("GO");
		// Clears the preload flag and the tutorial choice. With no local userDataCache, the player
		// is asked whether to start the prologue tutorial, and either answer starts Going with the
		// chosen flag. Returning players go straight to the opening.
		BaseLobbyMode.isPreloaded = false;
		toTutorial = false; 
		TouchObject.SetActive(false);
		SystemSFX.GetInstance().Play("SFX/System/ok");
		if (!LocalFileHandler.instance.FileExsist("userDataCache")) {
			msgBox.Show("序章", "序章(チュートリアル)を\n開始しますか？", delegate (GameObject go) {
				toTutorial = true;
                StartCoroutine( Going() );
			}, delegate (GameObject go) {
				toTutorial = false;
                StartCoroutine( Going() );
			});
		}
		else {
			toTutorial = false;
			StartCoroutine( Going() );
		}
	}

	public void ClickFeedBackURL(){
        Application.OpenURL("http://rc.dorsatix.co.jp/cs.aspx");
      
	}

	bool toTutorial;
	/// <summary>
	/// Fades out the screen, fades the music over 1.9 s and waits 2 s, so both finish before the
	/// scene changes. For the tutorial, QuestPassData is reset to stage 0 with no co-op, PvP or
	/// difficulty, and the stage scene is entered; otherwise the "Op" scene loads.
	/// </summary>
	IEnumerator Going () {
		TransitionObject.FadeOut(false);
		MusicManager.stop(1.9f);
		yield return new WaitForSeconds(2.0f);
		if (toTutorial) {
			GlobalStates.tutorial = true;
			MusicManager.stop(0.0f);
            QuestPassData.IsCoOp = false;
            QuestPassData.StageID = 0;
            QuestPassData.AreaName = string.Empty;
            QuestPassData.AreaID = 0;
            QuestPassData.OpenedChest = 0;
            QuestPassData.IsPvP = false;
            QuestPassData.difficulty = 0;
            InitPrefab.GoStageScene();
			
		}
		else {
			GlobalStates.tutorial = false;
			InitPrefab.Close();
			Application.LoadLevel("Op");
		}
	}


	private string serverErrorInfo = string.Empty;
	public UILabel version;
	public UILabel playerIDLabel;
	public MessageBox msgBox;
	IEnumerator UpdateProcess()
	{
		version.text = "ver. " + SystemConfig.instance.global["game_server_version"];
		yield return new WaitForSeconds(1.0f);

		// Only a cache that holds a public ID shows the ID label and the service button.
		if (LocalFileHandler.instance.FileExsist("userDataCache")) {
			LocalDataCacheObject cache = LitJson.JsonMapper.ToObject<LocalDataCacheObject>( LocalFileHandler.instance.Load("userDataCache") );
			if (cache != null && !string.IsNullOrEmpty(cache.publicID)) {
				playerIDLabel.text = "ID:" + cache.publicID;
				ServiceObject.SetActive(true);
			}
		}
		else {
			playerIDLabel.text = string.Empty;
		}
		MusicManager.play("BGM/op", 0.0f, 0.0f);
		UpdateWindowObject.Message("バージョン確認…", -1.0f);
		UpdateWindowObject.Open(false);
		yield return new WaitForSeconds(1.0f);
		StartCoroutine( DownloadClientInfo() );
		UpdateWindowObject.Message(string.Empty, 0.0f);
        // Polls every 0.1 s until DownloadClientInfo sets isClientInfoDownloaded. After a failed
        // attempt it shows the server error or a connection message; otherwise it shows download
        // progress.
        while (true)
        {
			if (isClientInfoRetryDownload) {
				if (displayOtherInfo) {
					UpdateWindowObject.Message("\n" + serverErrorInfo, -1);
				}
				else {
					UpdateWindowObject.Message("データのダウンロードに失敗しました\nネット環境をご確認下さい", -1.0f);
				}
			}
			else {
				UpdateWindowObject.Message("データダウンロード中です", AssetManager.GetInstance().GetDLProgress());
			}
            yield return new WaitForSeconds(0.1f);
            if (isClientInfoDownloaded)
                break;
        }

		ClientData.ClientInfo clientInfo  = ClientData.instance.clientInfo;
		// The server version minus its last part must have the same first part as the local
		// version, and its second part must not exceed the local one. Example: server "2.5.3"
		// gives "2.5"; local "2.4.9" fails because 4 < 5, local "2.6.0" passes, and local "3.6.0"
		// fails on the first part.
		string bigVersion = clientInfo.game_server_version.Substring(0, clientInfo.game_server_version.LastIndexOf("."));
		string[] bigVersionStr = bigVersion.Split('.');
		string[] myVersionStr = SystemConfig.instance.global["game_server_version"].Split('.');
		int bigVer = int.Parse(bigVersionStr[1]);
		int myVer = int.Parse(myVersionStr[1]);
		if (bigVersionStr[0] != myVersionStr[0] || myVer < bigVer)
		{
			UpdateWindowObject.Close();
			Debug.LogWarning("サーバーのバージョンにエラーが発生しました:" + clientInfo.game_server_version + " local:" + SystemConfig.instance.global["game_server_version"]);

			string storePageURL = string.Empty;
			storePageURL = clientInfo.googleplay;
			// On a mismatch, the only option is to open the store page named in the server info;
			// the coroutine then stops, so the title sequence never finishes.
			msgBox.Show("バージョンエラー", "ストアでアプリのバージョンアップを行ってください", delegate(GameObject go) {
				Application.OpenURL(storePageURL);
			},false);
			yield break;
		}

		// The preload runs on CoroutineHub's instance rather than on this component; progress is
		// polled every 0.1 s until DoneLoading returns true.
		CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadInitMode());
		UpdateWindowObject.Message(string.Empty, 0.0f);
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
			UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(),
                                       AssetManager.GetInstance().GetDLProgress());
            if (AssetManager.GetInstance().DoneLoading())
                break;
        }
				

		//スプラッシュ
    	UpdateWindowObject.Message("完成", 1f);
        yield return new WaitForSeconds(0.5f);
        UpdateWindowObject.Close();
        yield return new WaitForSeconds(0.5f);
		// Master data and language files are set up only after the preload finishes.
		ClientData.instance.SetupMasterData();
		
		// 言語リソース終わり
		LanguageLoader.GetInstance().InitLanguageFile();
		
		// ログイン処理終わり
		UpdateWindowObject.Open(false);
		UpdateWindowObject.Message("ログイン中…", -1f);
		yield return new WaitForSeconds(1f);
		UpdateWindowObject.Close();
		yield return new WaitForSeconds(0.5f);
		
		// ロゴ
		LogoObject.SetActive(true);
		yield return new WaitForSeconds(1f);
		
		// スタートボタン
		TouchObject.SetActive(true);
	}


	private bool isClientInfoDownloaded = false;
	private bool isClientInfoRetryDownload = false;
	private bool displayOtherInfo = false;
	/// <summary>
	/// Requests the client info with UID "none", stepping the REST call inside this coroutine. On
	/// failure it records the error text, replacing "errorConnectFail" or an empty result with a
	/// connection-error message, and retries after 15 s. On success it stores the info and the
	/// bundle base URL. isClientInfoDownloaded is set only after a success.
	/// </summary>
	IEnumerator DownloadClientInfo()			{
		isClientInfoDownloaded = false;
		isClientInfoRetryDownload = false;
		displayOtherInfo = false;

		while(true)		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("UID" , "none");
			
			ServerResponseObject SRO = new ServerResponseObject();
			IEnumerator e = ServerUtil.RESTCall("GetClientInfo", param, SRO);
			while (e.MoveNext())
				yield return e.Current;
			if (SRO.IsFailed)		{
				isClientInfoRetryDownload = true;
				displayOtherInfo = true;
				serverErrorInfo = SRO.Result;
				if (serverErrorInfo == "errorConnectFail") serverErrorInfo = "接続エラー";
				if (string.IsNullOrEmpty(serverErrorInfo)) serverErrorInfo = "接続エラー";
			} else		{
				displayOtherInfo = false;
				isClientInfoRetryDownload = false;
				ClientData.ClientInfo clientInfo = LitJson.JsonMapper.ToObject<ClientData.ClientInfo>(SRO.Result);
				ClientData.instance.clientInfo = clientInfo;
				AssetManager.GetInstance().SetBundleBaseURL(clientInfo.fileurl);
				break;
			}    
			yield return new WaitForSeconds(15.0f);
		}
		isClientInfoDownloaded = true;
	}
}
