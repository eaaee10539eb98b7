using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's units to choose from for a place of a knight team (SetSwitchTarget names it): the
/// chosen unit takes that place (trading places with it, if it is in the team already, or joining
/// at the end for an empty place), then the back button returns to the page that asked.
/// </summary>
public class SelectKnightListPage : UIFramePage {
	public ButtonController backButton;
	public UIGrid itemGrid;
	public GameObject unitCardPrefab;

	private List<UnitsCard> cards = new List<UnitsCard>();
	private int targetIdx;
	private EditKnightTeamPage.editMode mode;

	/// <summary>
	/// The place idx (now held by unitID, -1 for none) of the current knight team of that mode.
	/// </summary>
	public void SetSwitchTarget(int unitID, int idx, EditKnightTeamPage.editMode mode) {
		targetIdx = idx;
		this.mode = mode;
	}

	public override void OnOpen(string[] param) {
		List<UnitObject> units = ClientData.instance.UserData.units;
		for (int i = 0; i < units.Count; i++) {
			if (i >= cards.Count) {
				GameObject go = Instantiate(unitCardPrefab) as GameObject;
				go.transform.parent = itemGrid.transform;
				go.name = "unit" + i.ToString("D3");
				cards.Add(go.GetComponent<UnitsCard>());
			}
			cards[i].gameObject.SetActive(true);
			cards[i].Setup(units[i].id, UnitCardType.shortdata);
		}
		for (int i = units.Count; i < cards.Count; i++) {
			cards[i].gameObject.SetActive(false);
		}
		itemGrid.Reposition();
		base.OnOpen(param);
	}

	public void SelectUnit(UnitsCard card) {
		ButtonSFX.ins.Ok();
		UserDataObject user = ClientData.instance.UserData;
		List<int> team = mode == EditKnightTeamPage.editMode.GVE ? user.GetKnightGVETeamList(-1) : user.GetKnightGVGTeamList(-1);
		int old = team.IndexOf(card.unitID);
		if (targetIdx >= team.Count) {
			if (old < 0) {
				team.Add(card.unitID);
			}
		} else {
			if (old >= 0) {
				team[old] = team[targetIdx];
			}
			team[targetIdx] = card.unitID;
		}
		backButton.OnIconClick();
	}
}
