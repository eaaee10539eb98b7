using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// Named text files in the device's data folder (Application.persistentDataPath).
/// </summary>
public class LocalFileHandler {
	private static LocalFileHandler _instance;

	public static LocalFileHandler instance {
		get {
			if (_instance == null) {
				_instance = new LocalFileHandler();
			}
			return _instance;
		}
	}

	private string PathOf(string name) {
		return Path.Combine(Application.persistentDataPath, name);
	}

	public bool FileExsist(string name) {
		return File.Exists(PathOf(name));
	}

	/// <summary>
	/// The file's text; an empty string when there is no such file.
	/// </summary>
	public string Load(string name) {
		return FileExsist(name) ? File.ReadAllText(PathOf(name), Encoding.UTF8) : string.Empty;
	}

	public void Save(string text, string name) {
		File.WriteAllText(PathOf(name), text, new UTF8Encoding(false));
	}

	public void Delete(string name) {
		if (FileExsist(name)) {
			File.Delete(PathOf(name));
		}
	}
}
