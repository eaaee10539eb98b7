using UnityEngine;

/// <summary>
/// A cell of a stage's map preview: its tile by height (a blocked cell its own) and the unit on
/// it, if any (charaID; below 0 an open place of the player's team), enemy or ally.
/// </summary>
public class MapCellObject : MonoBehaviour {
	public UISprite cellSprite;
	public UISprite charaSprite;

	[HideInInspector]
	public int height;
	[HideInInspector]
	public bool isBlock;
	[HideInInspector]
	public int charaID;
	[HideInInspector]
	public bool isEnemy;

	/// <summary>
	/// Shows the cell as its values now say.
	/// </summary>
	public void Create() {
		gameObject.SetActive(true);
		cellSprite.spriteName = isBlock ? "cell_block" : "cell_" + height;
		charaSprite.gameObject.SetActive(charaID != 0);
		charaSprite.spriteName = charaID < 0 ? "team_place" : (isEnemy ? "enemy_" : "ally_") + charaID;
	}
}
