using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The lobby's root, on "____GameObject" of the scene "UISystemGen", kept across scenes once the
/// loading screen is done. It logs the player in, fetches the lobby's news, opens the home page,
/// and holds the lobby's dialogs: the message box, the connecting overlay and the progress window.
/// </summary>
public class BaseLobbyMode : MonoBehaviour {
	public static BaseLobbyMode instance;
	/// <summary>
	/// The lobby's downloads are done for this session.
	/// </summary>
	public static bool isPreloaded = false;

	public static string sortingPageURL = "/sortingpage";
	public static string filterPageURL = "/filterpage";
	public static string homePageURL = "/homepage";
	public static string questKnightInfoPageURL = "/questknightinfo";

	/// <summary>
	/// The player's team was changed here (a unit put in or taken out of a slot); CommitTeammate
	/// sends it.
	/// </summary>
	public static bool deployCommitTeammate = false;

	/// <summary>
	/// Unit cards made for the lobby's lists, kept to be used again.
	/// </summary>
	[HideInInspector]
	public List<UnitsCard> unitCards = new List<UnitsCard>();

	public MessageBox MessageBox;
	public MessagePage InputMsg;
	public GameObject ConnectingPage;
	public Window WindowPage;
	public GachaMessageBox GachaMsg;
	public UICamera UICamera;

	/// <summary>
	/// The gacha's result page, and the layer of what a draw or a bought unit shows (the result
	/// page's object).
	/// </summary>
	public GachaResultPage gachaResultPage;
	public GameObject GachaUI;

	/// <summary>
	/// The player's unit library before the last draw or purchase, to tell new units.
	/// </summary>
	[HideInInspector]
	public List<UnitLibraryObj> oldUnitLibrary;

	/// <summary>
	/// What a draw or a purchase gave, waiting to be shown: the ids in order, and how many of each.
	/// </summary>
	[HideInInspector]
	public List<int> unitQueue;
	[HideInInspector]
	public Dictionary<int, int> limitCount;

	/// <summary>
	/// The result page opens once the queue is shown.
	/// </summary>
	[HideInInspector]
	public bool isShowSkipResult;
	private bool triggerSkip;
	private bool isWeaponQueue;

	/// <summary>
	/// Set when the lobby comes back from a quest, so the home page reloads its banners.
	/// </summary>
	[HideInInspector]
	public bool isUseBackQuestURL = false;

	void Awake() {
		instance = this;
		ConnectingPage.SetActive(false);
		WindowPage.gameObject.SetActive(false);
		InputMsg.gameObject.SetActive(false);
		GachaMsg.gameObject.SetActive(false);
	}

	IEnumerator Start() {
		GlobalStates.CurrentMode = GlobalStates.Mode.LobbyMode;
		yield return StartCoroutine(UpdateUserData(false));
		yield return StartCoroutine(UpdateActivityList());
		yield return Resources.UnloadUnusedAssets();
		// The loading screen waits for this before it lets the player click through.
		InitPrefab.WaitResUnload = false;
		GoHomePage();
	}

	/// <summary>
	/// Back in the lobby after a stage: the player's data again, then the home page.
	/// </summary>
	public static void Renew() {
		GlobalStates.CurrentMode = GlobalStates.Mode.LobbyMode;
		instance.isUseBackQuestURL = true;
		instance.StartCoroutine(instance.RenewProcess());
	}

	private IEnumerator RenewProcess() {
		yield return StartCoroutine(UpdateUserData(false));
		yield return Resources.UnloadUnusedAssets();
		InitPrefab.WaitResUnload = false;
		GoHomePage();
	}

	/// <summary>
	/// Fetches the player's data (the login): with the device's login cache its id, else "none",
	/// for which the server gives the player's account; the cache is written from the answer.
	/// </summary>
	public IEnumerator UpdateUserData(bool showConnecting = true) {
		if (showConnecting) {
			OpenConnectingPage();
		}
		IEnumerator e = OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (showConnecting) {
			CloseConnectingPage();
		}
	}

	public IEnumerator OnlyUpdateUserData() {
		ClientData data = ClientData.instance;
		if (data.LocalDataCache == null && LocalFileHandler.instance.FileExsist("userDataCache")) {
			data.LocalDataCache = JsonMapper.ToObject<LocalDataCacheObject>(LocalFileHandler.instance.Load("userDataCache"));
		}
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", data.LocalDataCache != null ? data.LocalDataCache.seqID : "none");
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetUserData", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
			yield break;
		}
		data.UserData = JsonMapper.ToObject<UserDataObject>(SRO.Result);
		// The player's avatar comes with the player's data.
		JsonData raw = JsonMapper.ToObject(SRO.Result);
		data.AvatarData = raw.ContainsKey("avatar") ? JsonMapper.ToObject<AvatarObject>(raw["avatar"].ToJson()) : new AvatarObject();
		data.AvatarData.UID = data.UserData.UID;
		if (data.LocalDataCache == null || data.LocalDataCache.seqID != data.UserData.UID) {
			data.LocalDataCache = new LocalDataCacheObject();
			data.LocalDataCache.seqID = data.UserData.UID;
			data.LocalDataCache.publicID = data.UserData.publicID;
			LocalFileHandler.instance.Save(JsonMapper.ToJson(data.LocalDataCache), "userDataCache");
		}
	}

	/// <summary>
	/// The home page's news: event banners, ticker texts and named web addresses.
	/// </summary>
	private IEnumerator UpdateActivityList() {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache != null ? ClientData.instance.LocalDataCache.seqID : "none");
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetActivityList", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			yield break;
		}
		ActivityList list = JsonMapper.ToObject<ActivityList>(SRO.Result);
		ClientData.instance.activityInfos = list.activityInfos;
		ClientData.instance.marqueeInfos = list.marqueeInfos;
		ClientData.instance.webAnnoURLs = list.webAnnoURLs;
		ClientData.instance.activityData = list.activityData;
	}

	private class ActivityList {
		public ActivityInfo[] activityInfos { get; set; }
		public List<ClientData.ActivityDataObject> activityData { get; set; }
		public MarqueeInfo[] marqueeInfos { get; set; }
		public Dictionary<string, string> webAnnoURLs { get; set; }
	}

	// ---- pages -------------------------------------------------------------------------------

	/// <summary>
	/// Leaves the pages open (a guild frame and its tab, a shop) for the home page.
	/// </summary>
	public void GoHomePage() {
		foreach (UIFramePage page in GetComponentsInChildren<UIFramePage>()) {
			UIFrameManager.CloseURL(page.URL);
		}
		UIFrameManager.GoURL(homePageURL);
	}

	public void CloseHomePage() {
		UIFrameManager.CloseURL(homePageURL);
	}

	public WebViewPage GetHomePageWebView() {
		return GetComponentInChildren<HomePage>(true).fullVerWebView;
	}

	/// <summary>
	/// Starts a lobby tutorial, named by its file, the first time it is triggered on this device.
	/// </summary>
	public void TriggerTutorial(string file) {
		if (ClientFlag.Get(file) > 0) {
			return;
		}
		ClientFlag.Set(file, 1);
		StartCoroutine(PlayEvent(file, UICamera.transform));
	}

	/// <summary>
	/// Starts a lobby tutorial (its file) the first time its key is triggered on this device; at
	/// stands for where it shows.
	/// </summary>
	public void TriggerTutorialEvent(string key, string file, Transform at) {
		if (ClientFlag.Get(key) > 0) {
			return;
		}
		ClientFlag.Set(key, 1);
		StartCoroutine(PlayEvent(file, at));
	}

	/// <summary>
	/// Plays an event's script (Event/{id}.txt) on the event player under at: a line a click, the
	/// last click closes it; the back key is off meanwhile.
	/// </summary>
	public IEnumerator PlayEvent(string id, Transform at) {
		GameObject obj = Instantiate(Resources.Load("UI/Prefab/EventMode2")) as GameObject;
		obj.transform.parent = at;
		EventMode2 em = obj.GetComponent<EventMode2>();
		if (em.Load(id) == null) {
			Destroy(obj);
			yield break;
		}
		EventMode.eventRunning = true;
		while (em != null) {
			yield return null;
		}
		EventMode.eventRunning = false;
	}

	public GachaContentPage GetGachaPage() {
		return GetComponentInChildren<GachaContentPage>(true);
	}

	public bool IsGachaPageOpen() {
		return GetGachaPage().gameObject.activeSelf;
	}

	/// <summary>
	/// Shows the player's unit count against the cap on the label; returns the cap.
	/// </summary>
	public static int UpdateUnitCap(UILabel label, int maxUnit) {
		UserDataObject user = ClientData.instance.UserData;
		if (user == null) {
			return maxUnit;
		}
		if (label != null) {
			label.text = user.units.Count + "/" + user.unitCap;
		}
		return user.unitCap;
	}

	// ---- shop --------------------------------------------------------------------------------

	/// <summary>
	/// Fetches the shop's goods into ClientData.shopContent (null when the fetch fails).
	/// </summary>
	public IEnumerator UpdateShopContent(bool showConnecting) {
		return Fetch("GetShopContent", new Dictionary<string, object>(), showConnecting, delegate(string r) {
			ClientData.instance.shopContent = r == null ? null : JsonMapper.ToObject<ClientData.ShopItem[]>(r);
		});
	}

	public IEnumerator UpdateKPShopContent(bool showConnecting) {
		return Fetch("GetKPShopContent", new Dictionary<string, object>(), showConnecting, delegate(string r) {
			ClientData.instance.kpShopContent = r == null ? null : JsonMapper.ToObject<ClientData.ShopItem[]>(r);
		});
	}

	/// <summary>
	/// Fetches the event shop's zones into ClientData.activityZone.
	/// </summary>
	public IEnumerator GetActivityShopList(bool showConnecting) {
		return Fetch("GetActivityShopList", new Dictionary<string, object>(), showConnecting, delegate(string r) {
			ClientData.instance.activityZone = r == null ? null : JsonMapper.ToObject<ClientData.ActivityStoreZone[]>(r);
		});
	}

	/// <summary>
	/// Fetches a zone's goods, with what the player may still buy of each, into
	/// ClientData.activityContent.
	/// </summary>
	public IEnumerator GetActivityShopContent(int zoneID, bool showConnecting) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("activityID", zoneID);
		return Fetch("GetActivityShopContent", param, showConnecting, delegate(string r) {
			ClientData.instance.activityContent = r == null ? null : JsonMapper.ToObject<ClientData.ActivityStoreContent[]>(r);
		});
	}

	/// <summary>
	/// Makes the call for the player; done gets the result, or null when the call failed or was
	/// refused (the reason is shown).
	/// </summary>
	private IEnumerator Fetch(string call, Dictionary<string, object> param, bool showConnecting, System.Action<string> done) {
		if (showConnecting) {
			OpenConnectingPage();
		}
		param["UID"] = ClientData.instance.LocalDataCache.seqID;
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall(call, param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		bool failed = SRO.IsFailed || SRO.Result.StartsWith("error");
		if (failed) {
			OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
		}
		done(failed ? null : SRO.Result);
		if (showConnecting) {
			CloseConnectingPage();
		}
	}

	// ---- gacha -------------------------------------------------------------------------------

	/// <summary>
	/// The draw's confirmation: one draw (unless only ten are sold), ten draws where sold, cancel.
	/// </summary>
	public void OpenGachaMsg(string title, string msg, bool canTen, bool onlyTen, MessageBox.Callback one, MessageBox.Callback ten, MessageBox.Callback cancel) {
		GachaMsg.Show(title, msg, canTen, onlyTen, one, ten, cancel);
	}

	/// <summary>
	/// Draws from the offer (ten times with isTen): the server charges it and gives what it drew,
	/// which is then shown and listed on the result page.
	/// </summary>
	public void useLottary(int lotteryID, bool isTen) {
		StartCoroutine(UsingLottery(lotteryID, isTen));
	}

	private IEnumerator UsingLottery(int lotteryID, bool isTen) {
		OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("lotteryID", lotteryID);
		param.Add("isTen", isTen);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("UseLottery", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		GachaContentPage gachaPage = GetGachaPage();
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			CloseConnectingPage();
			OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), delegate(GameObject go) {
				gachaPage.gachaShowWheel.OpenModel();
			});
			yield break;
		}
		List<LotteryResponseData> result = JsonMapper.ToObject<List<LotteryResponseData>>(SRO.Result);
		List<UnitObject> oldUnits = ClientData.instance.UserData.units;
		oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;
		e = OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		e = gachaPage.UpdateLotteryList();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		CloseConnectingPage();
		gachaResultPage.Setup(result, oldUnits, oldUnitLibrary);
		unitQueue = new List<int>();
		limitCount = new Dictionary<int, int>();
		foreach (LotteryResponseData r in result) {
			if (r.type == (int)LotteryType.Unit) {
				unitQueue.Add(r.id);
				limitCount[r.id] = limitCount.ContainsKey(r.id) ? limitCount[r.id] + 1 : 1;
			}
		}
		InitWeaponFlag(false);
		CheckUnitQueue();
	}

	public void SetTriggerSkip(bool skip) {
		triggerSkip = skip;
	}

	/// <summary>
	/// The queue holds weapons, not units.
	/// </summary>
	public void InitWeaponFlag(bool isWeapon) {
		isWeaponQueue = isWeapon;
	}

	/// <summary>
	/// Shows each queued unit's (or weapon's) appearance in turn until skipped (its art is not
	/// here: it is named in the log), empties the queue, then opens the result page if asked.
	/// </summary>
	public void CheckUnitQueue() {
		if (unitQueue != null) {
			foreach (int id in unitQueue) {
				if (triggerSkip) {
					break;
				}
				Debug.Log((isWeaponQueue ? "Gacha weapon " : "Gacha unit ") + id);
			}
			unitQueue.Clear();
		}
		if (isShowSkipResult) {
			UIFrameManager.GoURL(gachaResultPage.URL);
		}
	}

	/// <summary>
	/// Readies the sorting page for the page whose sort button is pressed; the button's URL opens
	/// it.
	/// </summary>
	public void OpenSortingPage(UIFramePage parent, string defaultKey, UIFramePage.SendBack back) {
		UISortingPage page = UIFrameManager.GetPageFromURL(sortingPageURL) as UISortingPage;
		if (page != null) {
			page.Setup(parent, defaultKey, back);
		}
	}

	/// <summary>
	/// Readies the filter page with the opener's current choice; the button's URL opens it.
	/// </summary>
	public void OpenFilterPage(List<int> rares, List<int> values, bool noShowLv, bool noShowNotHave, UIFilterPage.NeedUpdate callback, List<int> showValues = null) {
		UIFilterPage page = UIFrameManager.GetPageFromURL(filterPageURL) as UIFilterPage;
		if (page != null) {
			page.SetUp(rares, values, noShowLv, noShowNotHave, callback, showValues != null ? showValues : new List<int>());
		}
	}

	/// <summary>
	/// Plays the animation of a unit's limit being broken, shown when a page opens after one (the
	/// animation's art is not here).
	/// </summary>
	public void PlayBreakLimitKeyAnimation() {
	}

	/// <summary>
	/// Told how an item use ended: the server's result, or the refusal's message.
	/// </summary>
	public delegate void UseItemCallback(string result);

	/// <summary>
	/// Uses num of an item (useType "use"): on the player, or on the unit or skill named (-1 for
	/// none); then the player's data is fetched again. A refusal is shown and handed to onError.
	/// </summary>
	public IEnumerator UseItem(int itemID, int num, string useType, int unitID, int skillID, UseItemCallback onDone, UseItemCallback onError) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("itemID", itemID);
		param.Add("num", num);
		param.Add("type", useType);
		param.Add("unitID", unitID);
		param.Add("skillID", skillID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("UseItem", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			string msg = Caption.Get(SRO.Result);
			OpenMsg(Caption.Get("Error"), msg, null);
			if (onError != null) {
				onError(msg);
			}
			yield break;
		}
		e = OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (onDone != null) {
			onDone(SRO.Result);
		}
	}

	/// <summary>
	/// The stage preview of a knight team (QuestKnightInfoPage), readied by its opener.
	/// </summary>
	public void OpenQuestKnightInfoPage() {
		UIFrameManager.GoURL(questKnightInfoPageURL);
	}

	public void CloseQuestKnightInfoPage() {
		UIFrameManager.CloseURL(questKnightInfoPageURL);
	}

	/// <summary>
	/// Sends the player's guild dungeon knight teams and the chosen one to the server, with no
	/// connecting page; showError shows a failure.
	/// </summary>
	public IEnumerator CommitKnightGVETeamDataBackground(bool showError) {
		UserDataObject user = ClientData.instance.UserData;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", user.UID);
		param.Add("knightGVETeam", user.knightGVETeam);
		param.Add("knightGVETeamCurrent", user.knightGVETeamCurrent);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("CommitKnightGVETeam", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			Debug.LogWarning("CommitKnightGVETeam failed!!! " + SRO.Result);
			if (showError) {
				OpenMsg(Caption.Get("Error"), "Error " + SRO.Result);
			}
		}
	}

	// ---- units ------------------------------------------------------------------------------

	/// <summary>
	/// Sends the player's current team ("SetTeam") where it was changed; a refusal is shown and the
	/// player's data fetched again.
	/// </summary>
	public IEnumerator CommitTeammate() {
		if (!deployCommitTeammate) {
			yield break;
		}
		deployCommitTeammate = false;
		UserDataObject user = ClientData.instance.UserData;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("teamIdx", user.teamCurrent);
		param.Add("team", user.GetTeamList(-1));
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("SetTeam", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			e = OnlyUpdateUserData();
			while (e.MoveNext()) {
				yield return e.Current;
			}
			RefreshTeammates();
		}
	}

	/// <summary>
	/// Shows the player's team again where the lobby shows it (the team page, when open).
	/// </summary>
	public void RefreshTeammates() {
		EditTeamPage page = GetComponentInChildren<EditTeamPage>();
		if (page != null) {
			page.Refresh();
		}
	}

	/// <summary>
	/// Locks or unlocks the player's units unitIDs ("LockUnits"), fetches the player's data again,
	/// then calls done; a refusal is shown.
	/// </summary>
	public IEnumerator lockedunits(List<int> unitIDs, bool locked, System.Action done) {
		OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("unitIDArr", unitIDs);
		param.Add("locked", locked);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("LockUnits", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
		}
		e = OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		CloseConnectingPage();
		if (done != null) {
			done();
		}
	}

	/// <summary>
	/// Plays the events the server queued for the player (such as a story scene after a
	/// promotion), one after another, once their assets are fetched.
	/// </summary>
	public IEnumerator RunEvent() {
		List<EventQueueObject> events = ClientData.instance.UserData.eventQueue;
		if (events == null) {
			yield break;
		}
		yield return StartCoroutine(AssetManager.GetInstance().PreLoadRunEvent());
		foreach (EventQueueObject ev in events) {
			if (ev.type == "cutscene") {
				yield return StartCoroutine(PlayEvent(ev.param, UICamera.transform));
			}
		}
	}

	// ---- dialogs -----------------------------------------------------------------------------

	public void OpenConnectingPage() {
		ConnectingPage.SetActive(true);
	}

	public void CloseConnectingPage() {
		ConnectingPage.SetActive(false);
	}

	public void OpenMsg(string title, string msg, MessagePage.Callback ok = null) {
		MessageBox.Show(title, msg, ok == null ? null : new MessageBox.Callback(ok), false);
	}

	/// <summary>
	/// A message that stays until its OK button is pressed.
	/// </summary>
	public void OpenFixedMsg(string title, string msg, MessagePage.Callback ok) {
		OpenMsg(title, msg, ok);
	}

	/// <summary>
	/// A question: OK and cancel, each with its callback.
	/// </summary>
	public void OpenMsg(string title, string msg, MessageBox.Callback ok, MessageBox.Callback cancel) {
		MessageBox.Show(title, msg, ok, cancel);
	}

	/// <summary>
	/// A dialog that asks for a text of at most limit characters; defaultText stands in the box
	/// until the player types, and showCount shows the character count.
	/// </summary>
	public void OpenInputMsg(string title, string msg, MessagePage.Callback ok, MessagePage.Callback cancel, string defaultText, int limit, bool showCount) {
		InputMsg.InputBox.characterLimit = limit;
		InputMsg.InputBox.value = string.Empty;
		InputMsg.InputBox.defaultText = defaultText;
		InputMsg.Setup(title, msg, ok, cancel);
		InputMsg.InputBox.GetComponent<InputTextNum>().SetVisiable(showCount);
	}

	/// <summary>
	/// A question with two answers, each with its own label and callback.
	/// </summary>
	public void OpenMsgSetYesNo(string title, string msg, string yes, string no, MessageBox.Callback onYes, MessageBox.Callback onNo) {
		MessageBox.Show(title, msg, onYes, onNo);
		MessageBox.okButton.GetComponentInChildren<UILabel>().text = yes;
		MessageBox.cancelButton.GetComponentInChildren<UILabel>().text = no;
	}

	/// <summary>
	/// A message box or the progress window is up, so the back key waits.
	/// </summary>
	public bool isWindowOpen() {
		return MessageBox.gameObject.activeSelf || WindowPage.gameObject.activeSelf;
	}

	public void OpenWindowPage(string title, string msg) {
		WindowPage.Open(false);
		WindowPage.Title(title);
		WindowPage.Message(msg, 0f);
	}

	public void SetWindowMsg(string msg) {
		WindowPage.messageLabel.text = msg;
	}

	public void SetWindowProgress(float progress) {
		WindowPage.progressBar.value = progress;
	}

	public void CloseWindowPage() {
		WindowPage.Close();
	}
}
