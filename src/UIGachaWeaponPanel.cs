using UnityEngine;

/// <summary>
/// The panel that shows a weapon a draw gave; Close hides the one open.
/// </summary>
public class UIGachaWeaponPanel : MonoBehaviour {
	private static UIGachaWeaponPanel open;

	void OnEnable() {
		open = this;
	}

	public static void Close() {
		if (open != null) {
			open.gameObject.SetActive(false);
		}
	}
}
