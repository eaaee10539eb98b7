using UnityEngine;

/// <summary>
/// The panel over a unit: its name and HP, and the last thing that happened to it (damage, a heal,
/// a miss...). It goes when the unit does.
/// </summary>
public class UnitPanel : MonoBehaviour {
	public UILabel HPLabel;
	public UILabel PopupLabel;
	private Unit owner;

	public Unit Owner {
		get { return owner; }
		set {
			owner = value;
			name = "Panel_" + owner.name;
		}
	}

	public Camera Camera { get; set; }

	public void ShowPopup(string text) {
		PopupLabel.text = text;
	}

	void Update() {
		if (owner == null || !owner.gameObject.activeInHierarchy) {
			gameObject.SetActive(false);
			return;
		}
		HPLabel.text = owner.name + " " + (int)owner.HP + "/" + (int)owner.MaxHP;
	}
}
