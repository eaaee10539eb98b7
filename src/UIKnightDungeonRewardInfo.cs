using UnityEngine;

/// <summary>
/// A reward slot of a zone: the booty (type and id) shown on the card of its kind, and how many
/// the guild holds. Clicking it shows who waits for that booty.
/// </summary>
public class UIKnightDungeonRewardInfo : MonoBehaviour {
	public ItemCard itemCard;
	public StuffsCard skillCard;
	public UnitsCard unitCard;
	public WeaponsCard weaponCard;
	public UILabel numLabel;

	[HideInInspector]
	public int zoneId;
	[HideInInspector]
	public int itemIndex;
	[HideInInspector]
	public string itemType;
	[HideInInspector]
	public int itemId;

	void OnClick() {
		NGUITools.FindInParents<KnightDungeonPage>(gameObject).OpenRewardQueuePage(itemType, itemId);
	}
}
