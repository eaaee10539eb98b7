using UnityEngine;

/// <summary>
/// A zone's block of the dungeon's reward page: its title and its reward slots
/// (UIKnightDungeonRewardInfo each) in a grid.
/// </summary>
public class UIKnightDungeonRewards : MonoBehaviour {
	public UILabel titleLabel;
	public UIGrid rewardGrid;
	public GameObject[] rewardObjs;
}
