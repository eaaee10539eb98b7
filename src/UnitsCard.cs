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
	public UIStarCount Rare;
	public MyUnitSprite unitSprite;
	public UISprite ElementSprite;
	public UISprite IdentitySprite;

	[HideInInspector]
	public int unitID;
	[HideInInspector]
	public string UID;

	/// <summary>
	/// The round border of a rarity: "circle_border_3" for rarity 3, "circle_border_0" for none.
	/// </summary>
	public static string GetCircleBorderName(int rare) {
		return "circle_border_" + rare;
	}

	/// <summary>
	/// Shows the unit unitID of the player UID (the player's own for ""; with that player's
	/// avatar ao), or, where given, that unit's data in place of the player's.
	/// </summary>
	public void Setup(int unitID, UnitCardType type, bool isQuestRelated_ = false, bool isNeedObtainNew_ = false, string UID = "", AvatarObject ao = null, UnitObject unitObj = null) {
		this.unitID = unitID;
		this.UID = UID;
		headSprite.spriteName = unitID.ToString();
		UnitDataObject data = ClientData.GetUnitData(unitID);
		UserDataObject user = string.IsNullOrEmpty(UID) ? ClientData.instance.UserData : ClientData.instance.GetUserDataWithUID(UID);
		UnitObject unit = unitObj ?? (user != null ? user.GetUnitObjByID(unitID) : null);
		BorderSprite.spriteName = GetCircleBorderName(data != null ? data.rare : 0);
		NameLabel.text = type == UnitCardType.onlyhead ? string.Empty : Caption.Get("unit_" + unitID);
		LvLabel.text = type == UnitCardType.onlyhead || unit == null ? string.Empty : "Lv." + unit.GetLv();
	}

	/// <summary>
	/// Shows or hides the mark of the unit's part on the card ("leader", "friend").
	/// </summary>
	public void OpenIdentitySprite(bool open, string identity) {
		IdentitySprite.gameObject.SetActive(open);
		IdentitySprite.spriteName = identity;
	}

	public void SelectCard(bool selected) {
		if (selector != null) {
			selector.SetSelect(selected);
		}
	}

	/// <summary>
	/// The icon of an element (as a unit's data gives it); empty for none.
	/// </summary>
	public static string GetElementSpriteName(int element) {
		return WeaponDetailPage.GetElementSpriteName(element);
	}

	/// <summary>
	/// The border of that rarity around the head.
	/// </summary>
	public void SetBorder(int rare) {
		BorderSprite.spriteName = GetCircleBorderName(rare);
	}
}
