using UnityEngine;

/// <summary>
/// One enchant slot of the weapon detail page: the attribute and value it adds, or the level
/// that opens it; its button shows while it is open.
/// </summary>
public class UIEnchantList : MonoBehaviour {
	public UILabel valueLabel;
	public GameObject button;
	public int index;

	/// <param name="type">The attribute type; 0 for an empty slot.</param>
	public void SetValue(int idx, int type, int value, int openLv, bool open) {
		index = idx;
		valueLabel.text = !open ? "Lv." + openLv : type == 0 ? string.Empty : Caption.Get("UnitProp_" + type) + " +" + value;
		button.SetActive(open);
	}
}
