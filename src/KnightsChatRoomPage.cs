/*
 * Shows the player's knights guild board as a list of chat cards, and lets the player post to it
 * or send a friend request to a poster. Opening or posting runs updateRoom. It fetches posts into
 * PostCache, waits for their assets to preload, then Gen rebuilds Cards under TheGrid. A friend
 * request takes two steps: SendMakeFriendRequest stores the target in the static TargetUID and
 * opens an input dialog, and that dialog's confirm callback SendFriendRequest starts adding, which
 * reads TargetUID. Each server call opens the lobby's connecting page around itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class KnightsChatRoomPage : MonoBehaviour {

	/// <summary>
	/// Static, so every instance shares it. SendMakeFriendRequest writes it, and adding reads it
	/// later, once the dialog is confirmed.
	/// </summary>
	public static string TargetUID = string.Empty;

	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public GameObject ChatCardPrefab;
	public GameObject ChatMyCard;
	public UIInput InputBox;
	/// <summary>
	/// Used twice: as the limit sent with ListGuildBoard and as the card cap in Gen.
	/// </summary>
	public static int MaxChatCard = 100;
	/// <summary>
	/// Minimum number of seconds between accepted posts, checked in CheckCanComment.
	/// </summary>
	public static double commentGap = 30.0f;

	/// <summary>
	/// Filled from the ListGuildBoard response in updateRoom. Gen reads it, so Gen must run after a
	/// successful fetch.
	/// </summary>
	public List<GuildBoardMessage> PostCache;

	private string CurrentTargetUID;

	public List<FriendCard> Cards;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	private string postMessage;
	/// <summary>
	/// Passed to the friend request input dialog and to every result dialog that adding opens.
	/// </summary>
	public MessagePage.Callback doneCallback;
	#region APIFUNC
	public void Open(){
		UpdateRoom();
	}
	public void SendMsg(){
		ButtonSFX.ins.Click();

		if (!CheckCanComment()) {
			return;
		}

		// Kept in a field because the posting coroutine sends it after the box has been cleared.
		postMessage = InputBox.label.text;
		InputBox.value = string.Empty;

		StopCoroutine("posting");
		StartCoroutine(posting());
	}

	/// <summary>
	/// Starts as the default DateTime, whose tick count is zero, so the first check always passes
	/// the gap test.
	/// </summary>
	private System.DateTime lastCommentTime;

	/// <summary>
	/// Checks the text length against InputBox.characterLimit and the time since the last accepted
	/// post against commentGap. All failed reasons are joined with line breaks into one dialog. On
	/// success it records the current time, so the gap counts from this check even if the post
	/// itself later fails.
	/// </summary>
	public bool CheckCanComment() {
		if (InputBox == null) 
			return false; 

		bool checkResult = true;
		string checkMessage = string.Empty;

		if (string.IsNullOrEmpty(InputBox.value) || InputBox.value.Length < 1) {
			checkResult = false;
			checkMessage = Caption.Get("SnsErr_WordCountMin");
		} else if (InputBox.value.Length > InputBox.characterLimit) {
			checkResult = false;
			checkMessage = Caption.Get("SnsErr_WordCountMax");
		}

		System.DateTime currTime = System.DateTime.Now;
		long currTimeTicks; 
		currTimeTicks = currTime.Ticks - lastCommentTime.Ticks;

		System.TimeSpan ts = new System.TimeSpan(currTimeTicks); 

		// For example, with commentGap at 30, a post 12 seconds after the last accepted one gives
		// TotalSeconds 12, which is below 30, so it is rejected.
		if (ts.TotalSeconds < commentGap) {
			checkResult = false;
			checkMessage = checkMessage + "\n" + Caption.Get("SnsErr_TimeLimit");
		}

		if (!checkResult) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("SnsErr_Title"), checkMessage, null);
		} else {
			lastCommentTime = currTime;
		}
		return checkResult;
	}

	/// <summary>
	/// Ignores objects that have no FriendCard, and the player's own card. If the poster is already
	/// a friend, an error dialog appears instead of a request.
	/// </summary>
	public void MakeFriend(GameObject go){

		FriendCard fc = go.GetComponent<FriendCard>();
		if(fc == null)
			return;

		if(fc.UID.Equals(ClientData.instance.UserData.UID))
			return;

		ButtonSFX.ins.Click();

		if(ClientData.instance.UserData.friends.Contains(fc.UID)){
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("WithFriendship"), fc.FriendNameLabel.text), null);
			return;
		}

		SendMakeFriendRequest(fc.UID, fc.FriendNameLabel.text, fc.Lv);
	}

	public void SendMakeFriendRequest(string fUID, string fName, int fLV){

		TargetUID = fUID;
		// The dialog's confirm callback is SendFriendRequest. It receives the dialog object and
		// uses its text as the request message.
		BaseLobbyMode.instance.OpenInputMsg(string.Format(Caption.Get("AddFriendTip"), fName, fLV), Caption.Get("AddFriendTitle"), SendFriendRequest, doneCallback, Caption.Get("AddFriendPosting"), 30, true);
	}

	public void SendFriendRequest(GameObject go){
		MessagePage mp = go.GetComponent<MessagePage>();
		if(mp == null){
			Debug.LogWarning("Wrong type. MessagePage is missing");
			return;
		}

		// Falls back to the default posting caption when the dialog has no input box.
		string giveMsg = (mp.InputBox != null)?mp.InputBox.label.text : Caption.Get("AddFriendPosting");;

		StopCoroutine("adding");
		StartCoroutine(adding(giveMsg));
	}
		
	/// <summary>
	/// Returns at once when no target is stored.
	/// </summary>
	IEnumerator adding(string giveMsg = ""){
		if(string.IsNullOrEmpty(TargetUID))
			yield break;

		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("owner", ClientData.instance.LocalDataCache.seqID);
		param.Add("target", TargetUID);
		param.Add("message", giveMsg);
		ServerResponseObject SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("Invite", param, SRO));

		BaseLobbyMode.instance.CloseConnectingPage();

		if(SRO.IsFailed){
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"), doneCallback);
		} else {
			string text = SRO.Result;
			// Results "2" and "1" each map to a captioned error dialog. Any other result text
			// counts as a sent request.
			if ( text == "2" ){
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("CanNotBefriendSelf"), doneCallback);
			} else if ( text == "1" ){
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("BefriendWaitForReply"), doneCallback);
			} else {
				Debug.Log(text);
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("FriendRequestSent"), doneCallback);
			}
			// Refreshes the board after every call that did not fail, including the two error
			// codes.
			UpdateRoom();
		}
	}
	#endregion

	public void UpdateRoom(){
		StopCoroutine("updateRoom");
		StartCoroutine(updateRoom());
	}

	/// <summary>
	/// Reloads up to MaxChatCard posts, waits for their assets to finish preloading, then rebuilds
	/// the cards; on failure it only closes the connecting page.
	/// </summary>
	IEnumerator updateRoom(){
		BaseLobbyMode.instance.OpenConnectingPage();
		var param = new Dictionary<string, object>();
		string[] eventNames = {"newPost"};
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("type", string.Empty);
		param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
		param.Add("skip", 0);
		param.Add("limit", MaxChatCard);

		var SRO =  new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("ListGuildBoard", param, SRO));

		if(SRO.IsFailed){
			Debug.Log("ListGuildBoard failed!");
			BaseLobbyMode.instance.CloseConnectingPage();
		} else {
			PostCache = JsonMapper.ToObject<List<GuildBoardMessage>>(SRO.Result);

			// The preload runs on CoroutineHub rather than on this component. The loop below polls
			// AssetManager every frame until DoneLoading reports true.
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadKnightsChatRoom(PostCache));
			while (true) {
				yield return null;

				float assetProgress = AssetManager.GetInstance().GetDLProgress();

				// The progress window opens only while a download is partly done: a progress of
				// 0.4 opens it, while 0 or 1 leaves it closed. A window that is already open is
				// reused.
				if (assetProgress > 0f && assetProgress < 1f && !BaseLobbyMode.instance.isWindowOpen()) {
					BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty); 
				}
				BaseLobbyMode.instance.SetWindowProgress(assetProgress);
				BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());

				if (AssetManager.GetInstance().DoneLoading()) {
					break;
				}
			}
			yield return null;

			Gen();
			yield return null;

			if (BaseLobbyMode.instance.isWindowOpen()) {
				BaseLobbyMode.instance.SetWindowProgress(1.0f);
				BaseLobbyMode.instance.CloseWindowPage();
			}
			BaseLobbyMode.instance.CloseConnectingPage();
		}
	}

	/// <summary>
	/// Destroys the previous cards and builds one per cached post, using ChatMyCard for the
	/// player's own posts and ChatCardPrefab for all others. Each card is named by its index in
	/// PostCache and set up from that post. Setting repositionNow makes the grid lay out the new
	/// children.
	/// </summary>
	public void Gen(){
		if(TheScroll != null)
			TheScroll.ResetPosition();

		if (Cards == null)
			Cards = new List<FriendCard>();

		foreach(FriendCard card in Cards)
			Destroy(card.gameObject);
		Cards.Clear();

		int size = PostCache.Count;
		for (int i = 0; i < size; i++) {
			if (i < size - MaxChatCard) {
				break;
			}
			GameObject myCard;
			if (PostCache[i].UID.Equals(ClientData.instance.UserData.UID)) {
				myCard = GenCard(ChatMyCard);
			} else {
				myCard = GenCard(ChatCardPrefab);
			}
			myCard.name = i.ToString();
			FriendCard card = myCard.GetComponent<FriendCard>();
			card.Setup(PostCache[i]);
			Cards.Add(card);
		}

		TheGrid.repositionNow = true;

		if(TheScroll != null)
			TheScroll.ResetPosition();
	}

	/// <summary>
	/// Clones the given template, parents it under TheGrid, resets its local transform through
	/// MiscUtilities and activates it.
	/// </summary>
	public GameObject GenCard(GameObject cardType){
		GameObject card = GameObject.Instantiate(cardType) as GameObject;
		TheGrid.AddChild(card.transform);
		MiscUtilities.ResetLocalTransformation(card.transform);
		card.SetActive(true);
		return card;
	}

	/// <summary>
	/// Sends the stored message together with the player's name, avatar and first team, plus the
	/// level of that team's first unit.
	/// </summary>
	IEnumerator posting(){
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();

		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("msg", postMessage);
		param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
		param.Add("type", string.Empty);
		param.Add("name", ClientData.instance.AvatarData.name);

		List<int> firstTeam = ClientData.instance.UserData.GetTeamList(0);
		UnitObject user = ClientData.instance.UserData.units.Find(x => x.id == firstTeam[0]);
		param.Add("lv", user.lv);
		param.Add("avatarInfo", ClientData.instance.AvatarData);
		param.Add("team", firstTeam);

		ServerResponseObject SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("PostGuildBoard", param, SRO));

		if (SRO.IsFailed) {
			BaseLobbyMode.instance.CloseConnectingPage();
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"), null);
		} else {
			// A result longer than five characters that begins with "error" is used as the caption
			// key for the error dialog and is also passed to UIFrameManager.HandleError.
			if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error") {
				Debug.LogWarning(SRO.Result);
				BaseLobbyMode.instance.CloseConnectingPage();
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
				UIFrameManager.HandleError(SRO.Result);
			} else {
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Send_Msg"), Caption.Get("PostSuc"), null);
				// updateRoom is stepped inline rather than started as a separate coroutine, so
				// this coroutine resumes only after the refreshed cards are built.
				IEnumerator roomUpdate = updateRoom();
				while (roomUpdate.MoveNext()) {
					yield return roomUpdate.Current;
				}
				BaseLobbyMode.instance.CloseConnectingPage();
			}
		}
	}
}

/// <summary>
/// One board post, as LitJson maps it from the ListGuildBoard response. team is a plain field,
/// while the other members are properties.
/// </summary>
public class GuildBoardMessage {
	public string UID { get; set; }
	public string msg { get; set; }
	public string guildID { get; set; }
	public string type { get; set; }
	public string name { get; set; }
	public int lv { get; set; }
	public string date { get; set; }
	public GuildBoardAvatarInfo avatarInfo { get; set; }
	public bool active { get; set; }
	public List<int> team;
	public string createdAt { get; set; }
	public string updatedAt { get; set; }
}
public class GuildBoardAvatarInfo {
	public string name;
	public string UID;
	public int classID;
	public int faceID;
	public int hairID;
	public int hairColorID;
	public int skinColorID;
	public int eyesColorID;
	public int gender;
	/// <summary>
	/// Copies each field into a new AvatarObject. SetAvatarInfo does the reverse and leaves the
	/// fields unchanged when given null.
	/// </summary>
	public AvatarObject ToAvatarObject() {
		return new AvatarObject() {
			name = name,
			UID = UID,
			classID = classID,
			faceID = faceID,
			hairID = hairID,
			hairColorID = hairColorID,
			skinColorID = skinColorID,
			eyesColorID = eyesColorID,
			gender = gender
		};
	}
	public void SetAvatarInfo(AvatarObject ao) {
		if (ao == null)
			return;
		name = ao.name;
		UID = ao.UID;
		classID = ao.classID;
		faceID = ao.faceID;
		hairID = ao.hairID;
		hairColorID = ao.hairColorID;
		skinColorID = ao.skinColorID;
		eyesColorID = ao.eyesColorID;
		gender = ao.gender;
	}
}
