using System.Collections.Generic;

/// <summary>
/// The list of asset bundles: the server's copy says what exists, the local copy (kept encrypted
/// in the cache folder) what has been downloaded, each with the CRC of its file.
/// </summary>
public class BundleList {
	public List<URLVersionPair> bundles { get; set; }

	/// <summary>
	/// The entry of that bundle name, or null.
	/// </summary>
	public URLVersionPair SearchURL(string url) {
		if (bundles == null) {
			return null;
		}
		return bundles.Find(b => b.URL == url);
	}

	public class URLVersionPair {
		public string URL { get; set; }
		public long newCRC { get; set; }
		public bool PreDownload { get; set; }
	}
}
