using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The captions of the language version, read from "Language/Caption.txt" (a bundle once the
/// downloads are done) as a map from caption key to text.
/// </summary>
public class LanguageLoader {
	private static LanguageLoader instance;
	private Dictionary<string, string> captions = new Dictionary<string, string>();

	public static LanguageLoader GetInstance() {
		if (instance == null) {
			instance = new LanguageLoader();
		}
		return instance;
	}

	public void InitLanguageFile() {
		TextAsset text = AssetManager.GetInstance().LoadAsset("Language/Caption.txt") as TextAsset;
		if (text == null) {
			Debug.LogError("Language file missing");
			return;
		}
		captions = JsonMapper.ToObject<Dictionary<string, string>>(text.text);
	}

	/// <summary>
	/// The caption's text; a key with no caption shows as itself.
	/// </summary>
	public string GetCaption(string key) {
		string text;
		if (key != null && captions.TryGetValue(key, out text)) {
			return text;
		}
		return key;
	}

	/// <summary>
	/// Maps each of the given caption texts back to its key.
	/// </summary>
	public Dictionary<string, string> GenerateRevMap(List<string> texts) {
		Dictionary<string, string> map = new Dictionary<string, string>();
		foreach (KeyValuePair<string, string> pair in captions) {
			if (texts.Contains(pair.Value) && !map.ContainsKey(pair.Value)) {
				map.Add(pair.Value, pair.Key);
			}
		}
		return map;
	}
}
