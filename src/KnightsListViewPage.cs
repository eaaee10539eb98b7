/*
 * Shows a paged list of guilds from the server and lets the player search, view recommendations,
 * open a guild's details, apply to join and re-sort the shown cards. Opening, searching, scrolling
 * to the end and recommending each stop any running load and start a coroutine that calls a REST
 * endpoint and parses the JSON into guild objects. That coroutine then fetches the leaders'
 * avatars and user data and fills pooled cards in infoCardList, hiding the rest. Paged loads share
 * the skip counter, the end flag and the last search filters, while recommended loads keep their
 * own skip counter and always fill from the first card. Joining goes through an input dialog whose
 * callback starts a guarded request coroutine.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KnightsListViewPage : UIFramePage {

	/// <summary>
	/// Count of guilds shown by paged loads; it is sent as the skip value and also marks where the
	/// next page's cards start.
	/// </summary>
	int loadedItems = 0;
	/// <summary>
	/// Skip offset for recommended guilds, kept apart from loadedItems so recommendations can page
	/// on their own.
	/// </summary>
	int recommendedItems = 0;
	/// <summary>
	/// Set once a response returns fewer guilds than the page limit; GetKnightsGuildList then exits
	/// without calling the server.
	/// </summary>
	bool itemsEnd = false;
	public string knightsInfoURL;
	public KnightsInfoPage knightInfoPage;
	public GameObject knightInfoPrefab;
	public GameObject emptyLabelObj;
	public UIGrid itemGrid;
	public UIScrollBar scrollbar;
	public UIScrollView TheScroll;
	/// <summary>
	/// Card pool that only grows; cards are reused by index and surplus ones are hidden rather than
	/// destroyed.
	/// </summary>
	public List<KnightsInfoCard> infoCardList = new List<KnightsInfoCard>();

	public ButtonController sortBtn;
	public UILabel SortLabel;

	/// <summary>
	/// True while GetKnightsGuildList runs, so scrolling to the end cannot queue another page.
	/// </summary>
	bool loading = false;
	Coroutine listLoad;

	public override void OnOpen(string[] param) {
		loadedItems = 0;
		recommendedItems = 0;
		itemsEnd = false;

		UIFramePage knightsTabPage = UIFrameManager.GetPageFromURL("/knightspage/");
		// Registers this page with the tab page under its own location path, only when the lookup
		// finds a page.
		if (knightsTabPage != null) ((KnightsTabPage)knightsTabPage).ChangeLocation(this, "/knightsfreemain/");

		if (listLoad != null) StopCoroutine(listLoad);
		// Stopping by name only matches coroutines started by name, which is how Recommend starts
		// GetRecommendedGuilds, so both load kinds halt before the fresh load.
		StopCoroutine("GetRecommendedGuilds");
		// With the counters reset above, this requests the first page with no filters.
		listLoad = StartCoroutine(GetKnightsGuildList(string.Empty, string.Empty, string.Empty));

		base.OnOpen(param);
	}

	public override void OnClose()
	{
		foreach (KnightsInfoCard kic in infoCardList){
			// Cards are hidden but kept in the pool, so a reopened page does not show stale
			// entries before its load fills them.
			kic.gameObject.SetActive(false);
		}
		base.OnClose();
	}

	#region Search
	public GuildSearchPage guildSearchPage;
	public void OpenGuildSearchPage() {
		ButtonSFX.ins.Open();
		guildSearchPage.Setup(
			string.Empty,
			string.Empty,
			new MessagePage.Callback(Search),
			null);
	}

	string searchGuildName;
	string searchDirection;
	string searchJoinMethod;
	void Search(GameObject go) {
		// Paging restarts at the first result; recommendedItems is left as it is, so
		// recommendations continue where they stopped.
		itemsEnd = false;
		loadedItems = 0;

		string _name = string.Empty;
		string _direction = string.Empty;
		string _joinmethod = string.Empty;

		if (guildSearchPage.nameInput.value != string.Empty){
			_name = guildSearchPage.nameInput.value;
		}

		// "NoAssign" means no filter and becomes an empty string, which GetKnightsGuildList leaves
		// out of the request.
		if (guildSearchPage.joinValue != "NoAssign"){
			_joinmethod = guildSearchPage.joinValue;
		}

		if (guildSearchPage.directionValue != "NoAssign"){
			_direction = guildSearchPage.directionValue;
		}

		if (listLoad != null) StopCoroutine(listLoad);
		StopCoroutine("GetRecommendedGuilds");
		listLoad = StartCoroutine(GetKnightsGuildList(_name, _direction, _joinmethod));
	}
	#endregion Search

	#region Apply
	public void ApplyJoin(KnightsGuildObject guildObject){
		if (guildObject == null){
			ButtonSFX.ins.Cancel();
			return;
		}
		ButtonSFX.ins.Click();
		// The ID is kept in a field because the dialog callback receives only the dialog object.
		applyGuildID = guildObject.guildID;
		BaseLobbyMode.instance.OpenInputMsg(
			Caption.Get("knightsApplyJoin") + Caption.Get("knightApplyTitle", new string[]{guildObject.name}),
			Caption.Get("knightApplyMsg"),
			new MessagePage.Callback(SendApplyRequest),
			null,
			Caption.Get("AddFriendPosting"),
			30,
			true);
	}

	string applyGuildID = string.Empty;
	string applyGuildMsg = string.Empty;

	void SendApplyRequest(GameObject box){
		// Called by the input dialog; when the dialog has no input box, the default posting
		// caption is sent as the message.
		if (box == null) return;

		MessagePage msgPage = box.GetComponent<MessagePage>();
		if (msgPage == null) return;

		if (msgPage.InputBox != null){
			applyGuildMsg = msgPage.InputBox.label.text;
		}else{
			applyGuildMsg = Caption.Get("AddFriendPosting");
		}
		KnightsInfoPage.IsDetail = false;

		StopCoroutine("Apply");
		StartCoroutine("Apply");
	}

	bool lockApply = false;

	IEnumerator Apply(){
		// lockApply rejects a second request while one is pending, and an empty ID means no
		// ApplyJoin preceded this call.
		if (lockApply || string.IsNullOrEmpty(applyGuildID)) yield break;
		BaseLobbyMode.instance.OpenConnectingPage();

		lockApply = true;
			Dictionary <string , object> param = new Dictionary<string, object> ();
			param.Add ("UID",ClientData.instance.UserData.UID);
			param.Add ("guildID", applyGuildID);
			param.Add ("msg", applyGuildMsg);

			ServerResponseObject SRO = new ServerResponseObject();
			IEnumerator itor;
			itor = ServerUtil.RESTCall("RequestJoinGuild", param, SRO);
			while (itor.MoveNext()) yield return itor.Current;
			if (SRO.IsFailed){
				Debug.LogWarning("RequestJoinGuild failed!!!");
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
			}else if (SRO.Result == "ok"){
				BaseLobbyMode.instance.OpenMsg(string.Empty, Caption.Get("ApplySendSuccess"), null);
			}else if (SRO.Result == "joined"){
				KnightsTabPage.serverCoolDownTime = 0;
				BaseLobbyMode.instance.OpenMsg(string.Empty, Caption.Get("ApplySendSuccessAndJoined"), null);
				UIFrameManager.CloseURL(URL);
				UIFrameManager.CloseURL("/knightspage/");
				UIFrameManager.GoURL("/knightspage/");
			}else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error"){
				BaseLobbyMode.instance.OpenMsg(string.Empty, Caption.Get(SRO.Result), null);
			}
		BaseLobbyMode.instance.CloseConnectingPage();
		// Cleared on every path, so a later callback without a new ApplyJoin is rejected by the
		// check at the top.
		applyGuildID = string.Empty;
		applyGuildMsg = string.Empty;
		lockApply = false;
	}
	#endregion Apply

	public void WatchDetail(KnightsGuildObject guildObject){
		ButtonSFX.ins.Click();
		// The details page is given the guild first, then this list closes before the details URL
		// opens.
		knightInfoPage.SetKnightsGuild(guildObject, true);
		UIFrameManager.CloseURL(URL);
		UIFrameManager.GoURL(knightsInfoURL);
	}

	public void OnScrollbarValueChange(){
		if (scrollbar.value >= 1f && !itemsEnd && !loading){
			// Any running load is stopped before the new one starts, so two requests
			// cannot fill the same cards at once.
			if (listLoad != null) StopCoroutine(listLoad);
			StopCoroutine("GetRecommendedGuilds");

			// Paging sends the last search filters, so later pages stay filtered by the last search.
			listLoad = StartCoroutine(GetKnightsGuildList(searchGuildName, searchDirection, searchJoinMethod));
		}
	}
	
	public void Recommend() {
		ButtonSFX.ins.Click();
		if (listLoad != null) StopCoroutine(listLoad);
		StopCoroutine("GetRecommendedGuilds");
		// Recommended results replace the list as one page, so paging stays off until the next open
		// or search.
		itemsEnd = true;

		StartCoroutine("GetRecommendedGuilds");
	}

	/// <summary>
	/// Loads one page of recommendations into the cards from index zero, using the same pooling and
	/// avatar steps as GetKnightsGuildList.
	/// </summary>
	IEnumerator GetRecommendedGuilds(){
		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary <string , object> param = new Dictionary<string, object> ();
		param.Add ("UID", ClientData.instance.UserData.UID);
		param.Add ("limit", ClientData.GetGuildSetting().ItemLimitPerPage);
		param.Add ("skip", recommendedItems);

		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator itor = ServerUtil.RESTCall("GetRecommendedGuilds", param, SRO); 
		while (itor.MoveNext()) yield return itor.Current;
		if (SRO.IsFailed){
			Debug.LogWarning("GetGuildList failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
		}else{
			List<KnightsGuildObject> newResult = LitJson.JsonMapper.ToObject<List<KnightsGuildObject>>(SRO.Result);
			
			//檢查還有沒有東西可以翻頁，如果沒有的話，試試看從第1頁開始載。
			if (newResult.Count == 0 && recommendedItems > 0){
				recommendedItems = 0;
				StartCoroutine("GetRecommendedGuilds");
				yield break;
			}

			//open empty label
			if (newResult.Count < ClientData.GetGuildSetting().ItemLimitPerPage) itemsEnd = true;
			emptyLabelObj.SetActive(newResult.Count < 1);

			List<string> presidentIDList = new List<string>();
			List<KnightsGuildObject> guildObjectList = new List<KnightsGuildObject>();

			int loaded = 0;
			foreach (KnightsGuildObject ko in newResult){
				++ recommendedItems;
				++ loaded;
				GameObject newObj = null;
				// A card is created only when the running count exceeds the pool, e.g. the fourth
				// guild with three pooled cards.
				if (loaded > infoCardList.Count){
					newObj = UnityEngine.Object.Instantiate(knightInfoPrefab) as GameObject;
					newObj.transform.parent = itemGrid.transform;
					newObj.transform.localScale = Vector3.one;
					newObj.name += loaded.ToString();
					
					infoCardList.Add(newObj.GetComponent<KnightsInfoCard>());
				}

				presidentIDList.Add(ko.leaderID);
				guildObjectList.Add(ko);
			}

			// A fresh response object means the cards are filled only if the avatar fetch itself
			// succeeded.
			SRO = new ServerResponseObject();
			itor = ClientData.instance.FetchAvatar(presidentIDList, SRO);
			while(itor.MoveNext()) yield return itor.Current;
			itor = ClientData.instance.FetchUserData(presidentIDList, ManageFriendsPage.friendIgnoreArr);
			while(itor.MoveNext()) yield return itor.Current;
			
			if (!SRO.IsFailed){
				for (int i = 0; i < guildObjectList.Count; ++ i){
					infoCardList[i].gameObject.SetActive(true);
					infoCardList[i].SetKnightsInfo(guildObjectList[i], false);
				}
			}
			
			// Hides cards left over from an earlier, longer list.
			for (int i = guildObjectList.Count; i < infoCardList.Count; ++ i){
				infoCardList[i].gameObject.SetActive(false);
			}

			itemGrid.repositionNow = true;
			itemGrid.Reposition();
			scrollbar.value = 0;
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Stores the filters first, so scroll paging reuses the last search.
	/// </summary>
	IEnumerator GetKnightsGuildList(string _guildName, string _direction, string _joinMethod){
		searchGuildName = _guildName;
		searchDirection = _direction;
		searchJoinMethod = _joinMethod;
		
		loading = true;
		
		if (itemsEnd) {
			loading = false;
			yield break;
		}

		BaseLobbyMode.instance.OpenConnectingPage();

		// New cards start after those already shown: with a limit of 10 and loadedItems at 10,
		// this page fills cards 10 to 19.
		int begin = loadedItems;

		Dictionary <string , object> param = new Dictionary<string, object> ();
		param.Add ("guildID", string.Empty);
		param.Add ("guildName", searchGuildName);
		param.Add ("limit", ClientData.GetGuildSetting().ItemLimitPerPage);
		param.Add ("skip", loadedItems);
		// Empty filters are omitted from the request, not sent as empty values.
		if (searchDirection != string.Empty)
			param.Add ("direction", searchDirection);
		if (searchJoinMethod != string.Empty)
			param.Add ("joinMethod", searchJoinMethod);

		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator itor = ServerUtil.RESTCall("GetGuildList", param, SRO); 
		while (itor.MoveNext()) yield return itor.Current;
		if (SRO.IsFailed){
			Debug.LogWarning("GetGuildList failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
		}else{
			List<string> presidentIDList = new List<string>();
			List<KnightsGuildObject> guildObjectList = new List<KnightsGuildObject>();

			List<KnightsGuildObject> newResult = LitJson.JsonMapper.ToObject<List<KnightsGuildObject>>(SRO.Result);

			//open empty label
			if (newResult.Count < ClientData.GetGuildSetting().ItemLimitPerPage) itemsEnd = true;
			emptyLabelObj.SetActive(newResult.Count < 1);

			foreach (KnightsGuildObject ko in newResult){
				++ loadedItems;
				GameObject newObj = null;
				if (loadedItems > infoCardList.Count){
					newObj = UnityEngine.Object.Instantiate(knightInfoPrefab) as GameObject;
					newObj.transform.parent = itemGrid.transform;
					newObj.transform.localScale = Vector3.one;
					newObj.name += loadedItems.ToString();
					
					infoCardList.Add(newObj.GetComponent<KnightsInfoCard>());
				}

				presidentIDList.Add(ko.leaderID);
				guildObjectList.Add(ko);
			}

			SRO = new ServerResponseObject();
			itor = ClientData.instance.FetchAvatar(presidentIDList, SRO);
			IEnumerator itor2 = ClientData.instance.FetchUserData(presidentIDList, ManageFriendsPage.friendIgnoreArr);
			// Because || short-circuits, the user-data fetch only advances once the avatar fetch
			// has finished.
			while(itor.MoveNext() || itor2.MoveNext()) {
				yield return itor.Current;
				yield return itor2.Current;
			}
			
			
			if (!SRO.IsFailed){
				for (int i = 0; i < guildObjectList.Count; ++ i){
					infoCardList[begin + i].gameObject.SetActive(true);
					infoCardList[begin + i].SetKnightsInfo(guildObjectList[i], false);
				}
			}
			
			// Hides pool cards past the new last entry, such as the extra cards left after a
			// search resets loadedItems to 0.
			for (int i = begin + guildObjectList.Count; i < infoCardList.Count; ++ i){
				infoCardList[i].gameObject.SetActive(false);
			}
			
			itemGrid.repositionNow = true;
			itemGrid.Reposition();
			scrollbar.value = 0;
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
		
		loading = false;
	}

	#region sorting
	public void Sorting() {
		// Runs only when the sort button points at the sorting page; SortGuild is passed as the
		// callback run after a key is chosen.
		if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL)) return;

		ButtonSFX.ins.Open();

		BaseLobbyMode.instance.OpenSortingPage(
			this,
			sortingKey,
			new SendBack(SortGuild));
		sortBtn.OnIconClick();
	}
	
	public void SortGuild() {
		if (TheScroll != null) TheScroll.ResetPosition();

		foreach (Transform t in itemGrid.GetChildList()){
			KnightsInfoCard kc = t.GetComponent<KnightsInfoCard>();
			// Each card is renamed to its sort key followed by its guild ID, which breaks ties
			// between equal keys.
			kc.gameObject.name = GetSortName(kc) + kc.guildObject.guildID;
		}

		if (SortLabel != null) SortLabel.text = sortCap;
		itemGrid.Reposition();
		if (itemGrid.cullUnseen) itemGrid.CullContent();

		if (TheScroll != null) TheScroll.ResetPosition();
	}
	
	/// <summary>
	/// Builds text whose ordinal order follows the chosen key; creation time uses the tick count,
	/// so older guilds come first as long as the counts have the same number of digits.
	/// </summary>
	string GetSortName(KnightsInfoCard kc) {
		int number = -1;
		
		// 選人數從高到低
		if (sortingKey.Equals("GuildMember")){
			// Subtracting from 999999 reverses the order: 30 members gives 999969 and 5 gives
			// 999994, so the larger guild sorts first while values stay within 0 to 999999.
			number = 999999 -kc.guildObject.memberAmount;
			return string.Format("{0:000000}", number);
			// 公會排名從高往低
		}else if (sortingKey.Equals("GuildRanking")){
			number = 999999 -kc.guildObject.rank;
			return string.Format("{0:000000}", number);
			// 公會等級從高往低
		}else if (sortingKey.Equals("GuildLevel")){
			number = 999999 -kc.guildObject.level;
			return string.Format("{0:000000}", number);
			// 聯盟成立時間
		}
		else if (sortingKey.Equals("GuildCreateTime")) return kc.guildObject.createdAt.Ticks.ToString();
		// 公會名稱
		return kc.guildObject.name;
	}
	#endregion sorting
	
	void OnEnable(){
		// The sort key goes back to creation time each time the page is enabled.
		sortingKey = "GuildCreateTime";
		RefreshSortCap();
		
		if (SortLabel != null) SortLabel.text = sortCap;
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
