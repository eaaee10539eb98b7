using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's team: one card a slot (as many as the team may hold), the empty ones with no unit,
/// and the count of the player's units against their cap. A click on a slot opens the unit list
/// (selectUnitURL) to put a unit there or take it out; back here, a changed team goes to the
/// server.
/// </summary>
public class EditTeamPage : UIFramePage {
	public UIGrid teamGrid;
	public GameObject teamCardPrefab;
	public UILabel unitCountLabel;
	public string selectUnitURL = "/selectunitpage/";

	private List<GameObject> cards = new List<GameObject>();

	public override void OnOpen(string[] param) {
		StartCoroutine(BaseLobbyMode.instance.CommitTeammate());
		Refresh();
		base.OnOpen(param);
	}

	/// <summary>
	/// Shows the team and the unit count as the player's data now holds them.
	/// </summary>
	public void Refresh() {
		foreach (GameObject card in cards) {
			Destroy(card);
		}
		cards.Clear();
		UserDataObject user = ClientData.instance.UserData;
		List<int> team = user.GetTeamList(-1);
		for (int i = 0; i < user.teamCap; i++) {
			int slot = i;
			GameObject card = Instantiate(teamCardPrefab) as GameObject;
			card.name = "Slot" + i;
			teamGrid.AddChild(card.transform);
			card.SetActive(true);
			UnitsCard uc = card.GetComponent<UnitsCard>();
			uc.Setup(i < team.Count ? team[i] : -1, i < team.Count ? UnitCardType.shortdata : UnitCardType.onlyhead);
			uc.OpenIdentitySprite(i == 0 && i < team.Count, "leader");
			UIEventListener.Get(card).onClick = go => SelectSlot(slot);
			cards.Add(card);
		}
		teamGrid.repositionNow = true;
		unitCountLabel.text = user.units.Count + "/" + user.unitCap;
	}

	/// <summary>
	/// Opens the unit list for the slot idx: the unit chosen there takes the slot's place.
	/// </summary>
	public void SelectSlot(int idx) {
		ButtonSFX.ins.Ok();
		List<int> team = ClientData.instance.UserData.GetTeamList(-1);
		SelectListPage page = UIFrameManager.GetPageFromURL(selectUnitURL) as SelectListPage;
		page.SetSwitchTarget(idx < team.Count ? team[idx] : -1, idx);
		UIFrameManager.CloseURL(URL);
		UIFrameManager.GoURL(selectUnitURL);
	}
}
