using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The gift inbox: a card for each gift the player has been sent (an item, skill, gold, gems, a
/// unit or a weapon), chosen by a click; receiving the chosen one gives it to the player. It keeps
/// the units waiting to be received and how many of each.
/// </summary>
public class GiftPanel : UIFramePage {
	public UIGrid giftGrid;
	public GameObject giftPrefab;
	public UILabel emptyLabel;

	public List<int> unitQueue;
	public Dictionary<int, int> limitCount;

	private List<GiftsCard> cards = new List<GiftsCard>();
	private GiftsCard chosen;

	public override void OnOpen(string[] param) {
		StartCoroutine(OpenList());
		base.OnOpen(param);
	}

	/// <summary>
	/// Fetches the inbox and shows a card for each gift; the first is chosen.
	/// </summary>
	private IEnumerator OpenList() {
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetGiftList", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		foreach (GiftsCard card in cards) {
			Destroy(card.gameObject);
		}
		cards.Clear();
		chosen = null;
		if (SRO.IsFailed) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			yield break;
		}
		foreach (GiftsListsObject gift in JsonMapper.ToObject<List<GiftsListsObject>>(SRO.Result)) {
			GameObject go = Instantiate(giftPrefab) as GameObject;
			go.name = gift.giftID;
			giftGrid.AddChild(go.transform);
			go.SetActive(true);
			GiftsCard card = go.GetComponent<GiftsCard>();
			card.Setup(gift);
			UIEventListener.Get(go).onClick = SelectGift;
			cards.Add(card);
		}
		giftGrid.Reposition();
		emptyLabel.text = cards.Count == 0 ? Caption.Get("NoGift") : string.Empty;
		if (cards.Count > 0) {
			SelectGift(cards[0].gameObject);
		}
	}

	public void SelectGift(GameObject go) {
		if (chosen != null) {
			chosen.SelectCard(false);
		}
		chosen = go.GetComponent<GiftsCard>();
		chosen.SelectCard(true);
	}

	/// <summary>
	/// Receives the chosen gift: the server gives it to the player; then the player's data and the
	/// inbox are fetched again.
	/// </summary>
	public void ReceiveGift() {
		if (chosen != null) {
			StartCoroutine(Receiving(chosen.objData));
		}
	}

	private IEnumerator Receiving(GiftsListsObject gift) {
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("giftID", gift.giftID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("ReceiveGift", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			BaseLobbyMode.instance.CloseConnectingPage();
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			yield break;
		}
		e = BaseLobbyMode.instance.OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (gift.gift.type == "unit") {
			unitQueue = new List<int>();
			unitQueue.Add(gift.gift.value);
			limitCount = new Dictionary<int, int>();
			limitCount.Add(gift.gift.value, 1);
			e = AssetManager.GetInstance().PreLoadRecevieAllGifts(this);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		BaseLobbyMode.instance.OpenMsg(Caption.Get("GiftReceived"), ClientData.instance.GetAnyName(gift.gift.type, gift.gift.value) + " x" + gift.gift.amount, null);
		e = OpenList();
		while (e.MoveNext()) {
			yield return e.Current;
		}
	}
}
