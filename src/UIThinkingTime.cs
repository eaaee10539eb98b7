using UnityEngine;

/// <summary>
/// The board that counts down a player's time to act; closed when there is no limit.
/// </summary>
public class UIThinkingTime : MonoBehaviour {
	public void Close() {
		gameObject.SetActive(false);
	}
}
