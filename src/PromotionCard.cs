using UnityEngine;

/// <summary>
/// One condition of a unit's promotion: an item or a currency, how many of it the promotion takes
/// and how many the player holds, marked reached when the player holds enough.
/// </summary>
public class PromotionCard : MonoBehaviour {
	public UISprite IconSprite;
	public UILabel NameLabel;
	public UILabel NumLabel;
	public UISprite ReachSprite;

	/// <summary>
	/// Marks a condition as reached or not.
	/// </summary>
	public static void SetReach(bool reach, UISprite sprite) {
		sprite.spriteName = reach ? "check_on" : "check_off";
	}

	/// <summary>
	/// num of the item itemID.
	/// </summary>
	public void Setup(int itemID, int num) {
		IconSprite.spriteName = ItemCard.GetItemIconName(itemID);
		Show(Caption.Get("Item_" + itemID), ClientData.instance.GetItemNum(itemID), num);
	}

	/// <summary>
	/// num of a currency: "gold", "gem" or "karma".
	/// </summary>
	public void SetupCurrency(string type, int num) {
		IconSprite.spriteName = ItemCard.GetCurrencyForItemName(type);
		Show(Caption.Get(ClientData.GetCaptionKeyByType(type)), ClientData.instance.GetAnyNum(type, 0), num);
	}

	private void Show(string name, int held, int num) {
		NameLabel.text = name;
		NumLabel.text = held + "/" + num;
		SetReach(held >= num, ReachSprite);
	}
}
