using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The gacha page: a card for each of the server's offers, the wheel model, and its web view for
/// the offers' details.
/// </summary>
public class GachaContentPage : UIFramePage {
	public WebViewPage webView;
	public GachaShowWheel gachaShowWheel;
	public UIGrid cardGrid;
	public GameObject cardPrefab;

	private List<GachaCard> cards = new List<GachaCard>();

	public override void OnOpen(string[] param) {
		StartCoroutine(OpenList());
		base.OnOpen(param);
	}

	private IEnumerator OpenList() {
		BaseLobbyMode.instance.OpenConnectingPage();
		IEnumerator e = UpdateLotteryList();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		foreach (GachaCard card in cards) {
			Destroy(card.gameObject);
		}
		cards.Clear();
		if (ClientData.instance.lotteryListObject != null) {
			foreach (LotteryListObject offer in ClientData.instance.lotteryListObject) {
				GameObject go = Instantiate(cardPrefab) as GameObject;
				cardGrid.AddChild(go.transform);
				go.SetActive(true);
				GachaCard card = go.GetComponent<GachaCard>();
				card.Setup(offer, this);
				cards.Add(card);
			}
		}
		cardGrid.Reposition();
		gachaShowWheel.OpenModel();
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Fetches the offers, with today's draws of the player, into ClientData.lotteryListObject.
	/// </summary>
	public IEnumerator UpdateLotteryList() {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetLotteryList", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			yield break;
		}
		ClientData.instance.lotteryListObject = JsonMapper.ToObject<List<LotteryListObject>>(SRO.Result);
	}
}
