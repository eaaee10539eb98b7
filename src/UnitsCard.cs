using UnityEngine;

/// <summary>
/// How much a unit card shows: only the unit's head, or the head with its name and level.
/// </summary>
public enum UnitCardType {
	onlyhead,
	shortdata,
}

/// <summary>
/// A card of one of the player's units: its head in a rarity border, with its name and level.
/// </summary>
public class UnitsCard : MonoBehaviour {
	public UISprite BorderSprite;
	public UISprite HeadSprite;
	public UILabel NameLabel;
	public UILabel LvLabel;
	public SelectBorder selector;
	public int unitID;

	/// <summary>
	/// The round border of a rarity: "circle_border_3" for rarity 3, "circle_border_0" for none.
	/// </summary>
	public static string GetCircleBorderName(int rare) {
		return "circle_border_" + rare;
	}

	public void Setup(int id, UnitCardType type) {
		unitID = id;
		UnitDataObject data = ClientData.GetUnitData(id);
		UnitObject unit = ClientData.instance.GetUnit(id);
		BorderSprite.spriteName = GetCircleBorderName(data != null ? data.rare : 0);
		HeadSprite.spriteName = "head_" + id;
		NameLabel.text = type == UnitCardType.onlyhead ? string.Empty : Caption.Get("unit_" + id);
		LvLabel.text = type == UnitCardType.onlyhead || unit == null ? string.Empty : "Lv." + unit.GetLv();
	}

	public void SelectCard(bool selected) {
		if (selector != null) {
			selector.SetSelect(selected);
		}
	}
}
