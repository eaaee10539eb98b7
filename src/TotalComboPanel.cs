using UnityEngine;

/// <summary>
/// The running total of a chain of hits (several hits of one skill, or a combo).
/// </summary>
public class TotalComboPanel : MonoBehaviour {
	private static TotalComboPanel instance;
	public UILabel TotalLabel;
	private int total;
	private float shownAt;

	void Awake() {
		instance = this;
	}

	public static TotalComboPanel GetInstance() {
		return instance;
	}

	/// <summary>
	/// Adds a hit's damage; a chain more than 3 seconds after the last hit starts again.
	/// </summary>
	public void UpdateCount(int damage) {
		if (Time.time - shownAt > 3f) {
			total = 0;
		}
		total += damage;
		shownAt = Time.time;
		TotalLabel.text = total.ToString();
	}
}
