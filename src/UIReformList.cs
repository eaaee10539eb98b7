using UnityEngine;

/// <summary>
/// One reform slot of the weapon detail page: the three base attributes it can raise by its
/// share, the level that opens it, and, once reformed, only the attribute chosen. The choosing
/// buttons show on the next slot to reform, when it is open.
/// </summary>
public class UIReformList : MonoBehaviour {
	public UILabel lvLabel;
	public UILabel attr1Label;
	public UILabel attr2Label;
	public UILabel attr3Label;
	public GameObject buttons;
	/// <summary>The three attributes, for the choosing buttons.</summary>
	public int type1, type2, type3;

	/// <param name="percent">The share of the base value the slot adds, in percent.</param>
	/// <param name="chosen">The attribute index reformed in this slot; -1 for none yet.</param>
	public void SetValue(int type1, int type2, int type3, int percent, int openLv, bool open, bool next, int chosen) {
		lvLabel.text = open ? string.Empty : "Lv." + openLv;
		this.type1 = type1;
		this.type2 = type2;
		this.type3 = type3;
		int[] types = { type1, type2, type3 };
		UILabel[] labels = { attr1Label, attr2Label, attr3Label };
		for (int i = 0; i < labels.Length; i++) {
			labels[i].text = Caption.Get("UnitProp_" + types[i]) + " +" + percent + "%";
			labels[i].gameObject.SetActive(chosen < 0 || chosen == i);
		}
		buttons.SetActive(open && next);
	}
}
