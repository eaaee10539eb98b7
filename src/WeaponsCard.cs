using UnityEngine;

/// <summary>
/// How much a weapon card shows: only the icon and level, the icon with name and type, a shop's
/// or reward's weapon (no level), or no type mark.
/// </summary>
public enum WeaponCardType {
	OnlyIcon,
	ShortData,
	store,
	NoTypeLabel,
}

/// <summary>
/// A card of a weapon: its icon in a rarity border, type, name, level and lock; for a weapon a
/// unit holds, that unit's head can take the icon's place.
/// </summary>
public class WeaponsCard : MonoBehaviour {
	public UISprite BorderSprite;
	public UISprite IconSprite;
	public UISprite TypeSprite;
	public UISprite LockSprite;
	public UILabel NameLabel;
	public UILabel LvLabel;
	public UIStarCount Rare;
	public SelectBorder selector;
	public UnitsCard unitHead;
	public string UID;
	public int weaponID;
	public WeaponCardType wType;
	public bool isSelect;
	private int holderID = -1;

	/// <summary>
	/// Shows one of the player's weapons, in the bag or on a unit; false when there is none of
	/// that uuid.
	/// </summary>
	public bool Setup(string uuid, WeaponCardType type) {
		WeaponSystem ws = ClientData.instance.weaponSystem;
		int holder = ws.GetUnitIDByEquipment(uuid);
		WeaponObject weapon = holder < 0 ? ws.GetWeapon(uuid) : ws.GetEquipment(uuid, holder);
		if (weapon == null || !SetUpById(weapon.id, type)) {
			return false;
		}
		UID = uuid;
		holderID = holder;
		LvLabel.text = "Lv." + weapon.lv;
		LockSprite.gameObject.SetActive(weapon.locked);
		if (holderID >= 0) {
			unitHead.Setup(holderID, UnitCardType.onlyhead);
		}
		setUnitHeadChange(true);
		return true;
	}

	/// <summary>
	/// Shows a weapon of the design table by its id, owned or not; false for an unknown id.
	/// </summary>
	public bool SetUpById(int id, WeaponCardType type) {
		WeaponDesignData data = ClientData.instance.weaponDesignTable.GetWeaponDesignData(id);
		if (data == null) {
			return false;
		}
		weaponID = id;
		wType = type;
		UID = string.Empty;
		holderID = -1;
		BorderSprite.spriteName = UnitsCard.GetCircleBorderName(data.rare);
		IconSprite.spriteName = data.icon;
		TypeSprite.spriteName = type == WeaponCardType.NoTypeLabel ? string.Empty : "weapon_type_" + data.type;
		NameLabel.text = type == WeaponCardType.OnlyIcon ? string.Empty : Caption.Get("Weapon_" + id);
		LvLabel.text = string.Empty;
		LockSprite.gameObject.SetActive(false);
		Rare.star = data.rare;
		Rare.Modify();
		setUnitHeadChange(true);
		return true;
	}

	/// <param name="withSound">Plays the choosing sound.</param>
	public void SelectCard(bool selected, bool withSound) {
		isSelect = selected;
		if (selector != null) {
			selector.SetSelect(selected);
		}
		if (withSound) {
			ButtonSFX.ins.Ok();
		}
	}

	/// <summary>
	/// true shows the weapon's icon; false, for a weapon a unit holds, that unit's head instead.
	/// </summary>
	public void setUnitHeadChange(bool showWeapon) {
		bool head = !showWeapon && holderID >= 0;
		unitHead.gameObject.SetActive(head);
		IconSprite.gameObject.SetActive(!head);
	}
}
