using UnityEngine;

/// <summary>
/// A unit of the player's in detail: "/unitdetailpage/2001" shows unit 2001 on its card, with its
/// values. Its back button returns to the team.
/// </summary>
public class UnitDetailPage : UIFramePage {
	public UnitsCard unitCard;
	public ButtonController BackTeamButton;

	public override void OnOpen(string[] param) {
		int unitID;
		if (param.Length > 2 && int.TryParse(param[2], out unitID)) {
			unitCard.unitID = unitID;
		}
		Refresh();
		base.OnOpen(param);
	}

	/// <summary>
	/// Shows the unit again as the player's data now holds it.
	/// </summary>
	public void Refresh() {
		unitCard.Setup(unitCard.unitID, UnitCardType.fulldetail);
		UnitObject unit = ClientData.instance.GetUnit(unitCard.unitID);
		if (unit != null) {
			unitCard.SetAbility(unit);
		}
	}

	public void Close() {
		UIFrameManager.CloseURL(URL);
	}
}
