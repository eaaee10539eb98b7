using UnityEngine;

/// <summary>
/// How much of a unit a card shows: only the head, or with its name and level.
/// </summary>
public enum UnitCardType {
	fulldetail,
	onlyhead,
	shortdata,
}

/// <summary>
/// A unit's card: which unit, of which player; the unit's head in its rarity's border, with its
/// name and level unless only the head is shown.
/// </summary>
public class UnitsCard : MonoBehaviour {
	public UISprite headSprite;
	public UISprite BorderSprite;
	public UILabel NameLabel;
	public UILabel LvLabel;
	public SelectBorder selector;
	/// <summary>
	/// The card's panel of the unit's abilities, shown in place of its status.
	/// </summary>
	public GameObject StatusAbility;

	/// <summary>
	/// The page that made the card.
	/// </summary>
	[HideInInspector]
	public UIFramePage parent;

	[HideInInspector]
	public int unitID;
	[HideInInspector]
	public string UID;
	private UnitCardType shownType;

	/// <summary>
	/// The round border of a rarity: "circle_border_3" for rarity 3, "circle_border_0" for none.
	/// </summary>
	public static string GetCircleBorderName(int rare) {
		return "circle_border_" + rare;
	}

	/// <summary>
	/// Shows the unit unitID of the player UID (the player's own for ""; with that player's
	/// avatar ao).
	/// </summary>
	public void Setup(int unitID, UnitCardType type, bool isQuestRelated_ = false, bool isNeedObtainNew_ = false, string UID = "", AvatarObject ao = null) {
		this.unitID = unitID;
		this.UID = UID;
		shownType = type;
		headSprite.spriteName = unitID.ToString();
		UnitDataObject data = ClientData.GetUnitData(unitID);
		UserDataObject user = string.IsNullOrEmpty(UID) ? ClientData.instance.UserData : ClientData.instance.GetUserDataWithUID(UID);
		UnitObject unit = user != null ? user.GetUnitObjByID(unitID) : null;
		BorderSprite.spriteName = GetCircleBorderName(data != null ? data.rare : 0);
		NameLabel.text = type == UnitCardType.onlyhead ? string.Empty : Caption.Get("unit_" + unitID);
		LvLabel.text = type == UnitCardType.onlyhead || unit == null ? string.Empty : "Lv." + unit.GetLv();
	}

	/// <summary>
	/// Only the unit's head.
	/// </summary>
	public void setOnlyHead(int unitID, bool isQuestRelated_, bool isNeedObtainNew_, bool showNew) {
		Setup(unitID, UnitCardType.onlyhead, isQuestRelated_, isNeedObtainNew_);
	}

	/// <summary>
	/// Shows the card's unit again, as the player's data now has it.
	/// </summary>
	public void Refresh() {
		Setup(unitID, shownType, false, false, UID);
	}

	/// <summary>
	/// Shows the abilities panel when the status was shown (statusShown false shows the status).
	/// </summary>
	public void SwitchStatus(bool abilityShown) {
		StatusAbility.SetActive(!abilityShown);
	}

	public void SelectCard(bool selected) {
		if (selector != null) {
			selector.SetSelect(selected);
		}
	}
}
