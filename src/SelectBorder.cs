using UnityEngine;

/// <summary>
/// The frame around a chosen card: shown while the card is selected.
/// </summary>
public class SelectBorder : MonoBehaviour {
	public void SetSelect(bool selected) {
		gameObject.SetActive(selected);
	}
}
