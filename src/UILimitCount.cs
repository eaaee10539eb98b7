using UnityEngine;

/// <summary>
/// A unit's limit break count: Modify shows limit on its label.
/// </summary>
public class UILimitCount : MonoBehaviour {
	public int limit;
	public UILabel limitLabel;

	public void Modify() {
		limitLabel.text = "+" + limit;
	}

	/// <summary>
	/// Shows limit each frame too, so that setting it is enough.
	/// </summary>
	void Update() {
		Modify();
	}
}
