using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A knight team's cards, one for each place of the team (a place with no unit shows unit -1),
/// shared by the guild dungeon's and the guild arena's team lists.
/// </summary>
public class ShareKnightTeamListPage : MonoBehaviour {
	public List<UnitsCard> teammateCards;

	/// <summary>
	/// Whether the cards can be clicked to change the team's units.
	/// </summary>
	public void SetTeammateUsgae(bool usage) {
		foreach (UnitsCard card in teammateCards) {
			card.GetComponent<UIButton>().isEnabled = usage;
		}
	}

	/// <summary>
	/// Shows the dungeon's knight team teamIdx.
	/// </summary>
	public void RefreshCards(int teamIdx) {
		List<int> team = ClientData.instance.UserData.GetKnightGVETeamList(teamIdx);
		if (team == null) {
			team = new List<int>();
		}
		for (int i = 0; i < teammateCards.Count; i++) {
			teammateCards[i].Setup(i < team.Count ? team[i] : -1, UnitCardType.onlyhead);
		}
	}

	/// <summary>
	/// The place in the team of that card; -1 for none of this list's.
	/// </summary>
	public int GetTeammateIdx(UnitsCard target) {
		return teammateCards.IndexOf(target);
	}
}
