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
}
