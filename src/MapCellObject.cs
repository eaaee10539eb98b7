using UnityEngine;

/// <summary>
/// A cell of a stage's map preview: its tile by height (a blocked cell its own) and the unit on
/// it, if any (charaID; -5 the friend's place, else below 0 an open place of the player's team),
/// enemy or ally; an enemy cell without a unit is under a big enemy's body.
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
		charaSprite.gameObject.SetActive(charaID != 0 || isEnemy);
		charaSprite.spriteName = charaID == -5 ? "friend_place" : charaID < 0 ? "team_place" : charaID == 0 ? "enemy_body" : (isEnemy ? "enemy_" : "ally_") + charaID;
	}

	/// <summary>
	/// Clears the cell: no height, no block, no unit.
	/// </summary>
	public void Reset() {
		height = 0;
		isBlock = false;
		charaID = 0;
		isEnemy = false;
	}
}
