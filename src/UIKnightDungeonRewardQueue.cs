using UnityEngine;

/// <summary>
/// A row of a booty's queue: place in line and the member waiting (leader unit and name).
/// </summary>
public class UIKnightDungeonRewardQueue : MonoBehaviour {
	public UILabel rankNumLabel;
	public UnitsCard unitCard;
	public UILabel playerNameLabel;
}
