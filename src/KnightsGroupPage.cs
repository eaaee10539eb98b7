/*
 * Hosts the guild view, with member list, chat room, apply list and management panels, and shows
 * one panel at a time through its tab. OnOpen hides everything and starts GetGuild. GetGuild
 * refreshes user and guild data at most once per 30 seconds of real time, timed by the shared
 * KnightsTabPage.serverCoolDownTime. SetGroup then picks the tabs to show from the player's guild
 * job and opens the member list.
 */
using UnityEngine;
using System.Collections;


public class KnightsGroupPage : UIFramePage {

	public GameObject memberList;
	public GameObject chatRoom;
	public GameObject applyList;
	public GameObject guildManage;

	public GameObject memberListTab;
	public GameObject chatRoomTab;
	public GameObject applyListTab;
	public GameObject guildManageTab;

	private GameObject currentPage;

    /// <summary>
    /// Taken from ClientData after GetGuild, and passed to the member, apply and manage panels when
    /// they open.
    /// </summary>
    private KnightsGuildObject guildObject;

    public void SetKnightsGuild(KnightsGuildObject _guildObject) {
        this.guildObject = _guildObject;
    }

	void CloseAll() {
		memberList.SetActive (false);
		chatRoom.SetActive (false);
		applyList.SetActive (false);
		guildManage.SetActive (false);
		memberListTab.SetActive (false);
		chatRoomTab.SetActive (false);
		applyListTab.SetActive (false);
		guildManageTab.SetActive (false);
	}

	public override void OnOpen (string[] param)
	{
		CloseAll ();

        this.StopCoroutine("GetGuild");
        this.StartCoroutine(GetGuild());

        base.OnOpen(param);
	}

	private IEnumerator GetGuild() {
        BaseLobbyMode.instance.OpenConnectingPage();
		BaseLobbyMode.instance.TriggerTutorial ("Tut/knights_organize");

		// Within 30 seconds of the last refresh, the guild cached in ClientData is reused without
		// a server call.
		if (Time.realtimeSinceStartup - KnightsTabPage.serverCoolDownTime > 30.0f){
			yield return StartCoroutine(BaseLobbyMode.instance.OnlyUpdateUserData());
			yield return StartCoroutine(ClientData.instance.UserData.UpdateKnightsGuild());
			KnightsTabPage.serverCoolDownTime = Time.realtimeSinceStartup;
		}

        this.guildObject = ClientData.instance.UserData.KnightsGuild;
        this.SetGroup();
    }

    private void SetGroup() {
		memberListTab.SetActive (true);
		chatRoomTab.SetActive (true);

		KnightsGuildSetting setting = ClientData.GetGuildSetting();

		foreach(KnightsGuildPermission per in setting.Permission){

			// The apply tab appears only when a permission entry for the player's guildJob lists
			// "ReplyRequestJoinGuild".
			if (per.Job == ClientData.instance.UserData.guildJob && per.Actions.Contains("ReplyRequestJoinGuild")) {
				applyListTab.SetActive (true);
			}
		}

		memberListTab.GetComponent<UIToggle>().value = true;
		this.OnMemberListTab();
	}

	/// <summary>
	/// The click sound plays only when switching from another panel, so the first selection after
	/// the component loads is silent. onChangePresident is assigned only while it is null, so a
	/// president's handler is attached to the page once.
	/// </summary>
	public void OnMemberListTab() {
		if (currentPage != null) {
			currentPage.SetActive (false);
			ButtonSFX.ins.Click();
		}

		currentPage = memberList;
		guildManage.SetActive (false);
		currentPage.SetActive (true);

		KnightsMemberListPage page = currentPage.GetComponent<KnightsMemberListPage> ();
		if (ClientData.instance.UserData.guildJob == "president" && page.onChangePresident == null) {
			page.onChangePresident = OnManagePermissionChange;
		}
		currentPage.GetComponent<KnightsMemberListPage>().Open(guildObject);
	}

	public void OnChatRoomTab() {
		if (currentPage != null) {
			currentPage.SetActive (false);
		}
		ButtonSFX.ins.Click();
		currentPage = chatRoom;
		currentPage.SetActive (true);
		currentPage.GetComponent<KnightsChatRoomPage>().Open();
	}

	public void OnApplyListTab() {
		if (currentPage != null) {
			currentPage.SetActive (false);
		}
		ButtonSFX.ins.Click();
		currentPage = applyList;
		currentPage.SetActive (true);
		currentPage.GetComponent<KnightsApplyListPage> ().Open (guildObject);
	}

	public void OnGuildManageTab() {
		if (currentPage != null) {
			currentPage.SetActive (false);
		}
		ButtonSFX.ins.Click();
		currentPage = guildManage;
		currentPage.SetActive (true);

		// The manage panel also uses a KnightsMemberListPage and is wired the same way as the
		// member list.
		KnightsMemberListPage page = currentPage.GetComponent<KnightsMemberListPage> ();
		if (ClientData.instance.UserData.guildJob == "president" && page.onChangePresident == null) {
			page.onChangePresident = OnManagePermissionChange;
		}
		page.Open(guildObject);
	}

	/// <summary>
	/// Rebuilds the tabs after a permission change, since the player's job may now add or remove
	/// the apply tab, then returns to the member list.
	/// </summary>
	void OnManagePermissionChange() {
		CloseAll ();
		SetGroup ();

		UIToggle toggle = memberListTab.GetComponent<UIToggle> ();
		toggle.value = true;

		OnMemberListTab ();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
