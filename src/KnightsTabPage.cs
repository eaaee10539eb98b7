using UnityEngine;
using System.Collections;

/// <summary>
/// The knights guilds' frame ("/knightspage/"): it opens the free main page for a player with no
/// guild and the guild's info page for a member, holds the back button of the page shown in it
/// (ActiveTab) and, for members, the tab bar.
/// </summary>
public class KnightsTabPage : UIFramePage {
	/// <summary>
	/// When the player's and the guild's data were last fetched; 0 makes the next open fetch them.
	/// </summary>
	public static float serverCoolDownTime = 0;

	public string homeURL = "/homepage";
	public string freeMainURL = "/knightsfreemain/";
	public string guildMainURL = "/knightsinfo/";

	public ButtonController backButton;
	public GameObject tabBar;

	/// <summary>
	/// The page shown in the frame; it closes with the frame.
	/// </summary>
	[HideInInspector]
	public UIFramePage ActiveTab;

	public bool showTab {
		get { return tabBar.activeSelf; }
		set { tabBar.SetActive(value); }
	}

	public override void OnOpen(string[] param) {
		showTab = false;
		StopCoroutine("OpenGuildPage");
		StartCoroutine("OpenGuildPage");
		base.OnOpen(param);
	}

	public override void OnClose() {
		if (ActiveTab != null && ActiveTab != this) {
			UIFrameManager.CloseURL(ActiveTab.URL);
		}
		ActiveTab = null;
		base.OnClose();
	}

	/// <summary>
	/// The back button closes location and goes to goURL.
	/// </summary>
	public void ChangeLocation(UIFramePage location, string goURL) {
		backButton.location = location;
		backButton.SetGoURL(goURL);
	}

	IEnumerator OpenGuildPage() {
		BaseLobbyMode.instance.OpenConnectingPage();
		if (Time.realtimeSinceStartup - serverCoolDownTime > 30f) {
			yield return StartCoroutine(BaseLobbyMode.instance.OnlyUpdateUserData());
			yield return StartCoroutine(ClientData.instance.UserData.UpdateKnightsGuild());
			serverCoolDownTime = Time.realtimeSinceStartup;
		}
		BaseLobbyMode.instance.CloseConnectingPage();

		bool hasGuild = !string.IsNullOrEmpty(ClientData.instance.UserData.guildID);
		ActiveTab = UIFrameManager.GetPageFromURL(hasGuild ? guildMainURL : freeMainURL);
		UIFrameManager.GoURL(hasGuild ? guildMainURL : freeMainURL);
	}
}
