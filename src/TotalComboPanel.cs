using UnityEngine;

/// <summary>
/// The running total of a chain of hits (several hits of one skill, or a combo).
/// </summary>
public class TotalComboPanel : MonoBehaviour {
	private static TotalComboPanel instance;
	public UILabel TotalLabel;
	private int total;

	void Awake() {
		instance = this;
	}

	public static TotalComboPanel GetInstance() {
		return instance;
	}

	/// <summary>
	/// Adds a hit's damage to the chain's total.
	/// </summary>
	public void UpdateCount(int damage) {
		total += damage;
		TotalLabel.text = total.ToString();
	}

	/// <summary>
	/// The chain is over (its action's skill board closes): the next hit starts a new total.
	/// </summary>
	public void EndChain() {
		total = 0;
	}
}
