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
/// name and level unless only the head is shown. In a unit list (parent) a click picks the unit,
/// or in a multiple choice adds or takes it from the choice.
/// </summary>
public class UnitsCard : UnitCard {
	public UISprite headSprite;
	public UISprite BorderSprite;
	public UILabel NameLabel;
	public UILabel LvLabel;
	public SelectBorder selector;
	public UIStarCount Rare;
	public MyUnitSprite unitSprite;
	public UISprite ElementSprite;
	public UISprite IdentitySprite;
	/// <summary>
	/// The card's panel of the unit's abilities, shown in place of its status.
	/// </summary>
	public GameObject StatusAbility;
	public UILabel AbilityLabel;
	public UILabel MaxLvLabel;
	public UISprite LockSprite;
	public UILabel KPLabel;
	public UILimitCount LimitCount;

	[HideInInspector]
	public int unitID;
	[HideInInspector]
	public string UID;
	private UnitCardType shownType;

	/// <summary>
	/// The page that made the card (a unit list: a click on the card picks its unit there).
	/// </summary>
	[System.NonSerialized]
	public UIFramePage parent;
	[HideInInspector]
	public bool isMultiChose;
	/// <summary>
	/// In a single choice, the button a click on the card presses too (none: only the pick).
	/// </summary>
	[System.NonSerialized]
	public ButtonController btnController;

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
		shownType = type;
		headSprite.spriteName = unitID.ToString();
		UnitDataObject data = ClientData.GetUnitData(unitID);
		UserDataObject user = string.IsNullOrEmpty(UID) ? ClientData.instance.UserData : ClientData.instance.GetUserDataWithUID(UID);
		UnitObject unit = unitObj != null ? unitObj : (user != null ? user.GetUnitObjByID(unitID) : null);
		BorderSprite.spriteName = GetCircleBorderName(data != null ? data.rare : 0);
		NameLabel.text = type == UnitCardType.onlyhead ? string.Empty : Caption.Get("unit_" + unitID);
		LvLabel.text = type == UnitCardType.onlyhead || unit == null ? string.Empty : "Lv." + unit.GetLv();
	}

	/// <summary>
	/// The square border of a unit of that rarity, and the border of its element icon.
	/// </summary>
	public static string GetUnitBorderName(int rare) {
		return "unit_border_" + rare;
	}

	public static string GetElemBorderName(int rare) {
		return "elem_border_" + rare;
	}

	/// <summary>
	/// Names the card after the player whose avatar ao is (a borrowed unit's owner); none keeps the
	/// unit's name.
	/// </summary>
	public void ResetName(AvatarObject ao) {
		if (ao != null) {
			NameLabel.text = ao.name;
		}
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
	/// Shows the lock mark of a locked unit of the player's, where show.
	/// </summary>
	public void ShowLocked(bool show) {
		UnitObject unit = ClientData.instance.GetUnit(unitID);
		LockSprite.gameObject.SetActive(show && unit != null && unit.locked);
	}

	/// <summary>
	/// Shows the karma that dismissing the unit pays back, where open.
	/// </summary>
	public void OpenKPLabel(bool open) {
		UnitObject unit = ClientData.instance.GetUnit(unitID);
		KPLabel.text = unit != null ? unit.GetKP() + " KP" : string.Empty;
		KPLabel.gameObject.SetActive(open);
	}

	/// <summary>
	/// Shows the unit's limit breaks, where open.
	/// </summary>
	public void OpenLimit(bool open) {
		UnitObject unit = ClientData.instance.GetUnit(unitID);
		LimitCount.limit = unit != null ? unit.limit : 0;
		LimitCount.Modify();
		LimitCount.gameObject.SetActive(open);
	}

	/// <summary>
	/// Shows or hides the mark of the unit's part on the card ("leader", "friend").
	/// </summary>
	public void OpenIdentitySprite(bool open, string identity) {
		IdentitySprite.gameObject.SetActive(open);
		IdentitySprite.spriteName = identity;
	}

	/// <summary>
	/// Shows the values of that unit (at its level and limit breaks).
	/// </summary>
	public void SetAbility(UnitObject unit) {
		string text = string.Empty;
		foreach (string key in new string[] { "HP", "Attack", "Defence", "MagicPower" }) {
			text += (text.Length > 0 ? " " : string.Empty) + Caption.Get(key) + " " + unit.GetPropertyByStr(key);
		}
		AbilityLabel.text = text;
	}

	/// <summary>
	/// Shows the abilities panel when the status was shown (statusShown false shows the status).
	/// </summary>
	public void SwitchStatus(bool abilityShown) {
		StatusAbility.SetActive(!abilityShown);
	}

	/// <summary>
	/// A unit of that id at level 1, with no limit breaks and no skills.
	/// </summary>
	public static UnitObject GetLvOneUnitObject(int unitID) {
		return CreateUnitObjectLvLimit(unitID, 1, 0);
	}

	/// <summary>
	/// A unit of that id with the experience its curve needs for level lv, and limit breaks.
	/// </summary>
	public static UnitObject CreateUnitObjectLvLimit(int unitID, int lv, int limit) {
		UnitObject unit = new UnitObject();
		unit.id = unitID;
		unit.limit = limit;
		unit.skill1 = unit.skill2 = unit.skill3 = -1;
		UnitDataObject data = ClientData.GetUnitData(unitID);
		LevelInfoObject info = ClientData.GetLevelInfo(lv);
		int curve = data != null ? data.curveExp : 0;
		unit.exp = info != null && info.expType != null && curve < info.expType.Length ? info.expType[curve] : 0;
		return unit;
	}

	void OnClick() {
		SelectListPage list = parent as SelectListPage;
		if (list == null) {
			return;
		}
		if (isMultiChose) {
			list.SelectUnitIDs(this);
			return;
		}
		list.SelectUnit(this);
		if (btnController != null) {
			btnController.OnIconClick();
		}
	}
}
