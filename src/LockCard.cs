using UnityEngine;

/// <summary>
/// A weapon's lock button: its mark tells whether the weapon is locked against selling.
/// </summary>
public class LockCard : MonoBehaviour {
	public UISprite lockSprite;

	public void SetShow(bool show) {
		gameObject.SetActive(show);
	}

	public void SetLock(bool locked) {
		lockSprite.spriteName = locked ? "lock_on" : "lock_off";
	}
}
