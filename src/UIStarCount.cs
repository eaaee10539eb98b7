using UnityEngine;

/// <summary>
/// A row of rarity stars: Modify shows the first star sprites of the row, as many as star.
/// </summary>
public class UIStarCount : MonoBehaviour {
	public int star;
	public UISprite[] stars;

	public void Modify() {
		for (int i = 0; i < stars.Length; i++) {
			stars[i].gameObject.SetActive(i < star);
		}
	}
}
