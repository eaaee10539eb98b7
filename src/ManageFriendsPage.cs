using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The friends page. Other players' data is fetched for their cards without the collections in
/// friendIgnoreArr: a card needs their units and team (the leader) and their base data.
/// "/managefriendspage/friends" lists the player's friends, "/managefriendspage/requests" the
/// friend requests sent to the player, each with its accept and refuse buttons.
/// </summary>
public class ManageFriendsPage : UIFramePage {
	public static string[] friendIgnoreArr = UserDataObject.GetIgnoreCollectionNames(new string[] { "Units", "Team", "UserData" });

	public UIGrid friendGrid;
	public GameObject friendCardPrefab;
	public UILabel friendCountLabel;

	private bool showRequests;
	private List<FriendCard> cards = new List<FriendCard>();

	/// <summary>
	/// A friend request as the server lists it: who asks, and what they wrote.
	/// </summary>
	public class FriendRequest {
		public string owner { get; set; }
		public string message { get; set; }
	}

	public override void OnOpen(string[] param) {
		showRequests = param.Length > 2 && param[2] == "requests";
		StopCoroutine("Refreshing");
		StartCoroutine("Refreshing");
		base.OnOpen(param);
	}

	/// <summary>
	/// Fetches the friends (or the requests), their data and avatars, and makes a card each.
	/// </summary>
	IEnumerator Refreshing() {
		BaseLobbyMode.instance.OpenConnectingPage();
		List<string> UIDs = ClientData.instance.UserData.friends;
		List<FriendRequest> requests = new List<FriendRequest>();
		IEnumerator e;
		if (showRequests) {
			ServerResponseObject SRO = new ServerResponseObject();
			e = ServerUtil.RESTCall("ListFriendRequests", new Dictionary<string, object>(), SRO);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			if (!SRO.IsFailed) {
				requests = JsonMapper.ToObject<List<FriendRequest>>(SRO.Result);
			}
			UIDs = requests.ConvertAll(r => r.owner);
			e = ClientData.instance.FetchUserData(UIDs, friendIgnoreArr);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			e = ClientData.instance.FetchAvatar(UIDs, new ServerResponseObject());
		}
		else {
			e = ClientData.instance.FetchFriends();
		}
		while (e.MoveNext()) {
			yield return e.Current;
		}
		foreach (FriendCard card in cards) {
			Destroy(card.gameObject);
		}
		cards.Clear();
		for (int i = 0; i < UIDs.Count; i++) {
			GameObject go = Instantiate(friendCardPrefab) as GameObject;
			go.name = "Friend" + i;
			friendGrid.AddChild(go.transform);
			go.SetActive(true);
			FriendCard card = go.GetComponent<FriendCard>();
			if (!card.Setup(UIDs[i], ClientData.instance.GetAvatarWithUID(UIDs[i]), !showRequests, null, showRequests ? requests[i].message : string.Empty)) {
				Destroy(go);
				continue;
			}
			UIEventListener.Get(card.AcceptBtn.gameObject).onClick = o => ReplyRequest(card, true);
			UIEventListener.Get(card.RejectBtn.gameObject).onClick = o => ReplyRequest(card, false);
			cards.Add(card);
		}
		friendGrid.repositionNow = true;
		friendCountLabel.text = ClientData.instance.UserData.friends.Count + "/" + ClientData.instance.UserData.friendCap;
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Accepts or refuses the request of the card's player; the player's data and the list are
	/// fetched again. A refusal of the server is shown.
	/// </summary>
	public void ReplyRequest(FriendCard card, bool accept) {
		ButtonSFX.ins.Ok();
		StartCoroutine(Replying(card.UID, accept));
	}

	IEnumerator Replying(string owner, bool accept) {
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("owner", owner);
		param.Add("reply", accept);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("ReplyFriendRequest", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (SRO.IsFailed || SRO.Result.StartsWith("error")) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
		}
		e = BaseLobbyMode.instance.OnlyUpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		StopCoroutine("Refreshing");
		StartCoroutine("Refreshing");
	}
}
