using System.Collections;
using UnityEngine;

/// <summary>
/// The lobby's right-hand page: it shows the one child named by the URL's third part,
/// "/switchcontentpage/backpack/" shows "backpack", and hides the others. The backpack's child
/// shows the chosen skill or item; an AP recovery item can be used from there, an item used on a unit
/// opens the list of units for it.
/// </summary>
public class SwitchContentPage : UIFramePage {
	public UISprite portrait;
	public UILabel portraitName;
	public UILabel portraitMsg;
	public UILabel backpackNameLabel;
	public UILabel backpackInfoLabel;
	public UILabel backpackNumLabel;
	public APRecoverCard apRecoverCard;
	public UILabel apLabel;
	public GameObject useButton;
	public ShopContent shopContent;

	/// <summary>
	/// The card chosen last, whose copy is shown.
	/// </summary>
	[HideInInspector]
	public GameObject ShopActiveTarget;

	/// <summary>
	/// The unit list where an item used on a unit (a limit break) is given its unit.
	/// </summary>
	public string useItemOnUnitURL = "/usekeypage/";

	private string shownContent = string.Empty;
	private GameObject displayObject;
	private int backpackID;
	private BackpackPage backpack;

	public override void OnOpen(string[] param) {
		string content = param.Length > 2 ? param[2] : string.Empty;
		shownContent = content;
		foreach (Transform child in transform) {
			child.gameObject.SetActive(child.name == content);
		}
		base.OnOpen(param);
	}

	/// <summary>
	/// Shows a copy of the chosen card in the content shown.
	/// </summary>
	public void SetDisplayObject(GameObject target) {
		ShopActiveTarget = target;
		CloseDisplayObject();
		Transform content = transform.Find(shownContent);
		displayObject = Instantiate(target) as GameObject;
		displayObject.name = "Display";
		displayObject.transform.parent = content != null ? content : transform;
	}

	public void CloseDisplayObject() {
		if (displayObject != null) {
			Destroy(displayObject);
		}
	}

	/// <summary>
	/// The chosen goods of a shop ("normal" or "karma") in the shop content.
	/// </summary>
	public void SetupShopContent(ClientData.ShopItem item, string shopType) {
		shopContent.shopType = shopType;
		shopContent.SetupShopContent(item);
	}

	/// <summary>
	/// The chosen goods of the event shop's zone zoneID in the shop content.
	/// </summary>
	public void SetupActivityShopContent(ClientData.ActivityStoreContent item, string shopType, int zoneID) {
		shopContent.shopType = shopType;
		shopContent.SetupActivityShopContent(item, zoneID);
	}

	/// <summary>
	/// The chosen skill or item of the backpack: name, description and how many the player
	/// holds; an AP recovery item also shows its card, the player's AP and the use button.
	/// </summary>
	public void SetupBackpackContent(int id, ShopItemType type, BackpackPage page) {
		backpackID = id;
		backpack = page;
		string key = type == ShopItemType.Skill ? "Skill_" : "Item_";
		int num = type == ShopItemType.Skill ? ClientData.instance.GetSkillNum(id) : ClientData.instance.GetItemNum(id);
		backpackNameLabel.text = Caption.Get(key + id);
		backpackInfoLabel.text = Caption.Get(key + "Info_" + id);
		backpackNumLabel.text = "x" + num;
		bool ap = type == ShopItemType.Item && ClientData.IsAPRecoverItem(id);
		apRecoverCard.gameObject.SetActive(false);
		if (ap) {
			apRecoverCard.Setup(id, ObjectType.Item);
			apRecoverCard.gameObject.SetActive(true);
			apRecoverCard.Select(true);
			apLabel.text = "AP " + ClientData.instance.UserData.GetAP() + "/" + ClientData.instance.UserData.GetAPMax();
		}
		apLabel.gameObject.SetActive(ap);
		useButton.SetActive((ap || ClientData.IsLimitBreakItem(id)) && num > 0);
	}

	/// <summary>
	/// Uses one of the chosen item, then shows the backpack's items again; an item used on a unit
	/// opens the unit list to choose the unit.
	/// </summary>
	public void UseBackpackItem() {
		if (ClientData.IsLimitBreakItem(backpackID)) {
			SelectListPage page = UIFrameManager.GetPageFromURL(useItemOnUnitURL) as SelectListPage;
			page.itemID = backpackID;
			UIFrameManager.GoURL(useItemOnUnitURL);
			return;
		}
		StartCoroutine(UsingBackpackItem());
	}

	private IEnumerator UsingBackpackItem() {
		BaseLobbyMode.instance.OpenConnectingPage();
		IEnumerator e = BaseLobbyMode.instance.UseItem(backpackID, 1, "use", -1, -1, null, null);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
		backpack.openList("backpackitempage");
	}

	/// <summary>
	/// Shows the portrait of the unit portraitID and the name of the player UID, as last fetched
	/// (none for an empty id).
	/// </summary>
	public void SetupPortraits(int portraitID, string UID) {
		portrait.spriteName = portraitID.ToString();
		AvatarObject ao = ClientData.instance.GetAvatarWithUID(UID);
		portraitName.text = ao != null ? ao.name : string.Empty;
	}

	/// <summary>
	/// Shows a guild member: the leader unit's portrait, the name and the self introduction.
	/// </summary>
	public void SetupKnightsGuildContent(string UID, string msg) {
		UserDataObject user = ClientData.instance.GetUserDataWithUID(UID);
		UnitObject leader = user != null ? user.GetLeader() : null;
		SetupPortraits(leader != null ? leader.id : 0, UID);
		portraitMsg.text = msg;
	}

	/// <summary>
	/// Shows a player who wrote to the player (a request to join): as a guild member is shown.
	/// </summary>
	public void SetupSnsContent(string UID, string msg) {
		SetupKnightsGuildContent(UID, msg);
	}
}
