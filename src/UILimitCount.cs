using UnityEngine;

/// <summary>
/// A unit's limit breaks: Modify shows limit on the label (and so does each frame).
/// </summary>
public class UILimitCount : MonoBehaviour {
	public int limit;
	public UILabel limitLabel;

	void Update() {
		Modify();
	}

	public void Modify() {
		limitLabel.text = "+" + limit;
	}
}
