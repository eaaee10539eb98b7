/*
 * Entry page of the knights tab for a player without a guild. It shows whether the player meets
 * the guild creation requirements, lets them name and create a guild, and opens the invite and
 * guild list pages. OnOpen resolves sibling pages from their URLs and points the shared
 * KnightsTabPage at its home location. OnEnable checks the level and gold requirements from the
 * guild setting and enables or greys out the name box and create button. CreateKnights checks the
 * name locally, asks the server whether creation is allowed and whether the name is taken, then
 * hands over to selectIconPage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KnightsFreeMainPage : UIFramePage {

	public string knightsSelectIconURL;
	public string knightsInviteViewURL;
	public string knightsListViewURL;
	public string knigthsTabURL;

	public KnightsSelectIconPage selectIconPage;

	public UIInput InputBox;
	public ButtonController createButtonCtrl;
	public GameObject requirementMsg;
	public UILabel requireLevelLabel;
	public UILabel requireGoldLabel;
	public UILabel requireFireLabel;
	public UILabel requireWaterLabel;
	public UILabel requireWindLabel;
	public UILabel requireEarthLabel;
	public UILabel requireLightLabel;
	public UILabel requireDarknessLabel;

	/// <summary>
	/// enoughLevel and enoughGold decide whether the create controls are enabled, and they keep
	/// their values between enables.
	/// </summary>
	private bool enoughLevel = false;
	private bool enoughGold = false;
	private bool enoughFire = false;
	private bool enoughWater = false;
	private bool enoughEarth = false;
	private bool enoughWind = false;
	private bool enoughLight = false;
	private bool enoughDarkness = false;

	private UIFramePage knightsSelectIconPage;
	private UIFramePage knightsInviteViewPage;
	private UIFramePage knightsListViewPage;
	private UIFramePage knigthsTabPage;

	public override void OnOpen(string[] param) {

		BaseLobbyMode.instance.OpenConnectingPage();

		// Each page is looked up once and cached. A lookup that returns null is retried on the
		// next open.
		if (knightsSelectIconPage == null) {
			knightsSelectIconPage = UIFrameManager.GetPageFromURL(knightsSelectIconURL);
		}
		if (knightsInviteViewPage == null) {
			knightsInviteViewPage = UIFrameManager.GetPageFromURL(knightsInviteViewURL);
		}
		if (knightsListViewPage == null) {
			knightsListViewPage = UIFrameManager.GetPageFromURL(knightsListViewURL);
		}
		if (knigthsTabPage == null) {
			knigthsTabPage = UIFrameManager.GetPageFromURL(knigthsTabURL);
		}
		// The cast requires knigthsTabURL to resolve to a KnightsTabPage.
		if (knigthsTabPage != null) {
			((KnightsTabPage)knigthsTabPage).ChangeLocation(knigthsTabPage, ((KnightsTabPage)knigthsTabPage).homeURL);
			((KnightsTabPage)knigthsTabPage).ActiveTab = this;
		}	

		base.OnOpen(param);

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	void OnEnable() {
		if (ClientData.instance.UserData != null) {
			UserDataObject user = ClientData.instance.UserData;

			UnitObject masterUnit = null;

			// Picks the highest-level unit among those IsMyMainUnit accepts. If there is none,
			// masterUnit stays null and the level requirement fails.
			for (int ui = 0; ui < user.units.Count; ++ui) {
				if (UnitDataObject.IsMyMainUnit(user.units[ui].id) == false) {
					continue;
				}

				if (masterUnit == null || masterUnit.GetLv() < user.units[ui].GetLv()) {
					masterUnit = user.units[ui];
				} else {
					continue;
				}
			}

			KnightsGuildSetting Setting = ClientData.GetGuildSetting();

			enoughLevel = masterUnit != null && masterUnit.GetLv() >= Setting.Restricts.level;
			if (requireLevelLabel != null) {
				// The required number gets the red tag only when the requirement is unmet. For
				// example, a required level of 20 with a best unit at level 15 shows the 20 in
				// red.
				requireLevelLabel.text = "[703315]" + Caption.Get("PlayerLevel") + "：" + (enoughLevel ? string.Empty : "[FF0000]") + Setting.Restricts.level.ToString();
			}

			foreach(KnightsGuildRequirements req in Setting.Requirements){

				switch(req.type){
					case "gold":
						// For example, 800 gold against a requirement of 1000 gives false and
						// shows the amount in red.
						enoughGold = user.gold >= req.amount;
						if (requireGoldLabel != null) {
							requireGoldLabel.text = "[703315]" + Caption.Get("Gold") + "：" + (enoughGold ? string.Empty : "[FF0000]") + req.amount.ToString();
						}
                    break;

                    case "item":
                      Debug.LogWarning("Not Implement!!");
                   break;

                    case "karma":
                      Debug.LogWarning("Not Implement!!");
                   break;

                    case "gem":
                      Debug.LogWarning("Not Implement!!");
                   break;
				}
			}

			// This one flag switches both the name box and the create button.
			bool okButton = enoughLevel && enoughGold;

			if (InputBox != null) {
				// The box's limit follows nameLen, and InputTextNum is refreshed so its shown
				// count matches.
				InputBox.characterLimit = Setting.Restricts.nameLen;
				InputTextNum inputTextNum = InputBox.GetComponent<InputTextNum>();
				if (inputTextNum != null) {
					inputTextNum.UpdateDisplay();
				}
				ButtonSwitch(InputBox.gameObject, okButton);
			}
			if (createButtonCtrl != null) {
				ButtonSwitch(createButtonCtrl.gameObject, okButton);
			}
		}
	}

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	public void OpenRequirement(){
		ButtonSFX.ins.Open();

		if (requirementMsg != null) {
			requirementMsg.SetActive(true);
		}
	}

	/// <summary>
	/// Clears KnightsInfoPage.IsDetail before starting. The name is read from InputBox.value, or is
	/// empty when there is no box.
	/// </summary>
	public void CreateKnights(){
		KnightsInfoPage.IsDetail = false;
		ButtonSFX.ins.Open();

		string mName = (InputBox != null)? InputBox.value : string.Empty;

		StopCoroutine("createKnights");
		StartCoroutine(createKnights(mName));
	}

	IEnumerator createKnights(string mName){
		// The cached guild is cleared before any check, so it stays null even when a check below
		// stops the coroutine.
		ClientData.instance.UserData.KnightsGuild = null;

		if(string.IsNullOrEmpty(mName)){
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("error_KnightsName_empty"), null);
			yield break;
		}

		// The length is compared with the same nameLen that OnEnable applies to InputBox.
		if (mName.Length > ClientData.GetGuildSetting().Restricts.nameLen) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("error_KnightsName_Limit"), ClientData.GetGuildSetting().Restricts.nameLen), null);
			yield break;
		}

		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);

		ServerResponseObject SRO =  new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("CanCreateGuild", param, SRO));

		if(SRO.IsFailed){
			Debug.LogWarning("CanCreateGuild failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),"Error " + SRO.Result, null);
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}

		// As in the chat room posting, a result longer than five characters that starts with
		// "error" is used as a caption key.
		if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error") {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}

		param = new Dictionary<string, object>();
		param.Add("guildName", mName);

		SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("GetGuildList", param, SRO));

		if(SRO.IsFailed){
			Debug.LogWarning("CreateKnights failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),"Error " + SRO.Result, null);
			BaseLobbyMode.instance.CloseConnectingPage();
		} else {
			// GetGuildList, filtered by name, returns the JSON "[]" when no guild has that name.
			// Any other text means the name is taken.
			if(SRO.Result != "[]"){
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("error_KnightsName_Exist"), null);
				BaseLobbyMode.instance.CloseConnectingPage();
			} else {
				selectIconPage.isCreating = true;
				// A cooldown of zero makes the 30 second check in KnightsGroupPage.GetGuild pass
				// whenever the app has run for more than 30 seconds, so that page fetches fresh
				// user and guild data on its next open.
				KnightsTabPage.serverCoolDownTime = 0;

				if (knigthsTabPage != null) {
					((KnightsTabPage)knigthsTabPage).ChangeLocation(selectIconPage, URL);
					((KnightsTabPage)knigthsTabPage).ActiveTab = selectIconPage;
				}

				createButtonCtrl.OnIconClick();
			}
		}
	}

	/// <summary>
	/// Tints each direct child widget of the target white when on and grey when off. UILabel
	/// children are left untouched, so labels keep their colour. It then enables or disables the
	/// target's collider and UIButton to match, so the target must have a collider.
	/// </summary>
	void ButtonSwitch(GameObject target, bool turnOn) {
		List<UIWidget> widgetCache = new List<UIWidget>();
		foreach (Transform t in target.transform) {
			UIWidget w = t.GetComponent<UIWidget>();
			if (w != null) {
				widgetCache.Add(w);
			}
		}
		for (int wi = 0; wi < widgetCache.Count; ++wi) {
			if (widgetCache[wi].GetComponent<UILabel>() == null) {
				widgetCache[wi].color = turnOn ? Color.white : Color.grey;
			}
		}
		target.collider.enabled = turnOn;

		UIButton btn = target.GetComponent<UIButton>();
		if (btn != null)
		{
			btn.enabled = turnOn;
		}
	}

	/// <summary>
	/// Both list buttons pass this page's URL to ChangeLocation along with the destination page,
	/// then make the destination the active tab.
	/// </summary>
	public void OnClickInviteListButton(){
		ButtonSFX.ins.Open();

		if (knigthsTabPage != null) {
			((KnightsTabPage)knigthsTabPage).ChangeLocation(knightsInviteViewPage, URL);
			((KnightsTabPage)knigthsTabPage).ActiveTab = knightsInviteViewPage;
		}
	}

	public void OnClickListViewButton(){
		ButtonSFX.ins.Open();

		if (knigthsTabPage != null) {
			((KnightsTabPage)knigthsTabPage).ChangeLocation(knightsListViewPage, URL);
			((KnightsTabPage)knigthsTabPage).ActiveTab = knightsListViewPage;
		}
	}

}
