using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Picks a guild's icon, the portrait of one of the units the player has met. While isCreating,
/// picking one founds the guild with the name typed on the free main page; otherwise it changes
/// the player's guild's icon (SetGuildInfo). Either way the guild frame then opens afresh.
/// </summary>
public class KnightsSelectIconPage : UIFramePage {
	public bool isCreating = false;

	public KnightsFreeMainPage freeMainPage;
	public UIGrid iconGrid;
	public GameObject iconPrefab;

	/// <summary>
	/// Lists one icon for each unit the player has met, named after the unit's id.
	/// </summary>
	public override void OnOpen(string[] param) {
		List<UnitLibraryObj> units = ClientData.instance.UserData.unitsLibrary;
		if (units == null) {
			units = new List<UnitLibraryObj>();
		}
		while (iconGrid.transform.childCount < units.Count) {
			GameObject go = Instantiate(iconPrefab) as GameObject;
			go.transform.parent = iconGrid.transform;
			go.transform.localScale = Vector3.one;
			UIEventListener.Get(go).onClick = OnClickIcon;
		}
		for (int i = 0; i < iconGrid.transform.childCount; i++) {
			GameObject go = iconGrid.transform.GetChild(i).gameObject;
			go.SetActive(i < units.Count);
			if (i < units.Count) {
				go.name = units[i].id.ToString();
			}
		}
		iconGrid.Reposition();
		base.OnOpen(param);
	}

	void OnClickIcon(GameObject go) {
		SelectIcon(int.Parse(go.name));
	}

	public void SelectIcon(int iconID) {
		ButtonSFX.ins.Click();
		StopCoroutine("Submit");
		StartCoroutine(Submit(iconID));
	}

	IEnumerator Submit(int iconID) {
		BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		string call = "SetGuildInfo";
		if (isCreating) {
			call = "CreateGuild";
			param.Add("guildName", freeMainPage.InputBox.value);
			param.Add("iconID", iconID);
		} else {
			param.Add("key", "iconID");
			param.Add("val", iconID);
		}
		ServerResponseObject SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall(call, param, SRO));

		BaseLobbyMode.instance.CloseConnectingPage();
		if (SRO.IsFailed) {
			Debug.LogWarning(call + " failed!!!");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
		} else if (SRO.Result.StartsWith("error")) {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
		} else {
			isCreating = false;
			KnightsTabPage.serverCoolDownTime = 0;
			UIFrameManager.CloseURL(URL);
			UIFrameManager.CloseURL("/knightspage/");
			UIFrameManager.GoURL("/knightspage/");
		}
	}
}
