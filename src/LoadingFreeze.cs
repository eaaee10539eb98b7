using UnityEngine;

/// <summary>
/// The Stage scene's cover shown while something loads.
/// </summary>
public class LoadingFreeze : MonoBehaviour {
	public void Show() {
		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}
