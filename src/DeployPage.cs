using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Readies a stage for battle: the friends whose leader may be borrowed (a card a friend; a click
/// chooses one, a second click lets it go), the stage's preview (QuestInfoPage) and the start: the
/// server notes the stage ("CreateStage"), QuestPassData takes it and the Stage scene loads.
/// </summary>
public class DeployPage : UIFramePage {
	public UILabel stageLabel;
	public UIGrid allyGrid;
	public GameObject allyCardPrefab;
	public QuestInfoPage questInfoPage;

	private int section;
	private int stage;
	private int diff;
	private int allyID = -1;
	private string allyUID = string.Empty;
	private List<UnitsCard> allyCards = new List<UnitsCard>();

	/// <summary>
	/// The stage (counting from 1) of that chapter, at that difficulty; no friend chosen yet.
	/// </summary>
	public void SetStage(int section, int stage, int diff) {
		this.section = section;
		this.stage = stage;
		this.diff = diff;
		allyID = -1;
		allyUID = string.Empty;
	}

	public override void OnOpen(string[] param) {
		stageLabel.text = section + "-" + stage;
		StartCoroutine(ListAllies());
		base.OnOpen(param);
	}

	public override void OnClose() {
		UIFrameManager.CloseURL(questInfoPage.URL);
		base.OnClose();
	}

	/// <summary>
	/// The friends' data and avatars from the server, then a card a friend showing the friend's
	/// leader under the friend's name.
	/// </summary>
	IEnumerator ListAllies() {
		foreach (UnitsCard card in allyCards) {
			Destroy(card.gameObject);
		}
		allyCards.Clear();
		BaseLobbyMode.instance.OpenConnectingPage();
		IEnumerator e = ClientData.instance.FetchFriends();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		foreach (UserDataObject friend in ClientData.instance.friendUserDataCache) {
			string uid = friend.UID;
			UnitObject leader = friend.GetLeader();
			if (leader == null) {
				continue;
			}
			GameObject go = Instantiate(allyCardPrefab) as GameObject;
			go.name = uid;
			allyGrid.AddChild(go.transform);
			go.SetActive(true);
			UnitsCard card = go.GetComponent<UnitsCard>();
			AvatarObject ao = ClientData.instance.GetAvatarWithUID(uid);
			card.Setup(leader.id, UnitCardType.fulldetail, false, false, uid, ao);
			card.ResetName(ao);
			card.SelectCard(uid == allyUID);
			UIEventListener.Get(go).onClick = delegate(GameObject clicked) { SelectAlly(card); };
			allyCards.Add(card);
		}
		allyGrid.Reposition();
	}

	/// <summary>
	/// Chooses the friend of that card to borrow the leader of; the chosen friend's card lets it go.
	/// </summary>
	public void SelectAlly(UnitsCard card) {
		bool choose = card.UID != allyUID;
		allyUID = choose ? card.UID : string.Empty;
		allyID = choose ? card.unitID : -1;
		foreach (UnitsCard c in allyCards) {
			c.SelectCard(c.UID == allyUID);
		}
	}

	/// <summary>
	/// The borrowed unit and its owner; -1 and "" for none.
	/// </summary>
	public void GetAllyID(out int id, out string uid) {
		id = allyID;
		uid = allyUID;
	}

	/// <summary>
	/// Shows the stage's preview, with the chosen friend's unit.
	/// </summary>
	public void OpenQuestInfo() {
		questInfoPage.Setup(this, section, stage, diff);
		UIFrameManager.GoURL(questInfoPage.URL);
	}

	public void GoStage() {
		StartCoroutine(goStage());
	}

	/// <summary>
	/// The server notes the stage (a refusal is shown and the page stays); QuestPassData takes the
	/// stage (its StageID, counting from 1) and the friend, the quest pages close and the battle loads.
	/// </summary>
	IEnumerator goStage() {
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("areaID", section);
		param.Add("stageID", stage);
		param.Add("difficulty", diff);
		param.Add("allyUID", allyUID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("CreateStage", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			yield break;
		}
		ClientData.instance.UserData.stageCache = JsonMapper.ToObject<StageCache>(SRO.Result);
		QuestGroupObject area = QuestGroupObject.GetQuestArea(section);
		QuestPassData.AreaID = section;
		QuestPassData.StageID = stage;
		QuestPassData.AreaName = area != null ? area.name : string.Empty;
		QuestPassData.difficulty = diff;
		QuestPassData.OpenedChest = 0;
		QuestPassData.IsPvP = false;
		QuestPassData.IsCoOp = false;
		QuestPassData.allyUID = allyUID;
		QuestPassData.allyIsFriend = allyUID != string.Empty;
		ClientData.instance.allyUserCache = ClientData.instance.GetUserDataWithUID(allyUID);
		UIFrameManager.CloseURL(URL);
		QuestPanel quests = BaseLobbyMode.instance.GetComponentInChildren<QuestPanel>();
		if (quests != null) {
			UIFrameManager.CloseURL(quests.URL);
		}
		InitPrefab.GoStageScene();
	}
}
