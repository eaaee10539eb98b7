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
	/// The name or description of a skill or item: "Item_1", "Item_Info_1".
	/// </summary>
	public static string GetItemCaption(ShopItemType type, int id, CaptionType caption) {
		return Get((type == ShopItemType.Skill ? "Skill_" : "Item_") + (caption == CaptionType.Info ? "Info_" : "") + id);
	}
}
