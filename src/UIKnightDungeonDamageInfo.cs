using UnityEngine;

/// <summary>
/// A row of the dungeon's damage ranking: rank, member (leader unit and name), zone, damage and
/// its bar against the top one.
/// </summary>
public class UIKnightDungeonDamageInfo : MonoBehaviour {
	public UILabel rankNumLabel;
	public UnitsCard unitCard;
	public UILabel playerNameLabel;
	public UILabel nameLabel;
	public UILabel damageNumLabel;
	public UISlider damageBar;
}
