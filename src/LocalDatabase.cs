using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Static tables downloaded from the server as one zip (table/clientData.zip) and kept in the
/// device's data folder; a table is found by its asset id, such as "StaticData/Item.txt".
/// </summary>
public class LocalDatabase {
	private static Dictionary<string, string> tables;
	private static float progress;

	private static string CachePath {
		get { return Path.Combine(Application.persistentDataPath, "clientData.zip"); }
	}

	public static bool HasLocalCache {
		get { return File.Exists(CachePath); }
	}

	public static float DownloadingProgress {
		get { return progress; }
	}

	/// <summary>
	/// Fetches the zip until it arrives and keeps it as the local cache.
	/// </summary>
	public static IEnumerator InitialDownload(string url) {
		progress = 0f;
		while (true) {
			WWW www = new WWW(url);
			yield return www;
			if (www.error == null) {
				File.WriteAllBytes(CachePath, www.bytes);
				tables = null;
				break;
			}
			Debug.LogWarning("clientData download failed: " + www.error);
			yield return new WaitForSeconds(1f);
		}
		progress = 1f;
	}

	private static Dictionary<string, string> Tables() {
		if (tables == null) {
			tables = new Dictionary<string, string>();
			if (HasLocalCache) {
				using (ZipArchive zip = ZipFile.OpenRead(CachePath)) {
					foreach (ZipArchiveEntry e in zip.Entries) {
						using (StreamReader r = new StreamReader(e.Open())) {
							tables[e.FullName] = r.ReadToEnd();
						}
					}
				}
			}
		}
		return tables;
	}

	public static bool ServerTableExist(string assetID) {
		return Tables().ContainsKey(assetID);
	}

	/// <summary>
	/// The table's text, or an empty string.
	/// </summary>
	public static string GetTable(string assetID) {
		string text;
		return Tables().TryGetValue(assetID, out text) ? text : string.Empty;
	}
}
