using UnityEngine;

/// <summary>
/// How much of a unit a card shows.
/// </summary>
public enum UnitCardType {
	fulldetail,
	onlyhead,
	shortdata,
}

/// <summary>
/// A unit's card: which unit, of which player, and the unit's head.
/// </summary>
public class UnitsCard : MonoBehaviour {
	public UISprite headSprite;

	[HideInInspector]
	public int unitID;
	[HideInInspector]
	public string UID;

	/// <summary>
	/// Shows the unit unitID of the player UID (with that player's avatar ao).
	/// </summary>
	public void Setup(int unitID, UnitCardType type, bool isQuestRelated_ = false, bool isNeedObtainNew_ = false, string UID = "", AvatarObject ao = null) {
		this.unitID = unitID;
		this.UID = UID;
		headSprite.spriteName = unitID.ToString();
	}
}
