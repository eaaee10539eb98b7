/// <summary>
/// Which caption of a thing: its name.
/// </summary>
public enum CaptionType {
	Name,
}

/// <summary>
/// Caption text by key, with {0}, {1}... filled from the arguments.
/// </summary>
public class Caption {
	public static string Get(string key, params string[] args) {
		string text = LanguageLoader.GetInstance().GetCaption(key);
		if (args != null && args.Length > 0 && text != null) {
			text = string.Format(text, args);
		}
		return text;
	}

	/// <summary>
	/// The caption of an item or a skill of the shop: "Item_1" is item 1's name.
	/// </summary>
	public static string GetItemCaption(ShopItemType type, int id, CaptionType captionType) {
		return Get((type == ShopItemType.Skill ? "Skill_" : "Item_") + id);
	}
}
