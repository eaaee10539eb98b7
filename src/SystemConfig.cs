using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The client's settings, read once from Resources/SystemConfig: the server's address and version,
/// and whether static data and assets come from bundles.
/// </summary>
public class SystemConfig {
	private static SystemConfig _instance;

	public static SystemConfig instance {
		get {
			if (_instance == null) {
				_instance = new SystemConfig();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Each setting by name, as text.
	/// </summary>
	public Dictionary<string, string> global;

	private SystemConfig() {
		TextAsset text = Resources.Load("SystemConfig") as TextAsset;
		global = text != null ? JsonMapper.ToObject<Dictionary<string, string>>(text.text) : new Dictionary<string, string>();
	}
}
