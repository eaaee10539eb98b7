using System;

/// <summary>
/// An event banner on the home page: its text, banner image, where it leads (a page URL starting
/// with "/" or a web address) and its time window in server time.
/// </summary>
public class ActivityInfo {
	public string content { get; set; }
	public string bannerURL { get; set; }
	public string URL { get; set; }
	public bool AppendUID { get; set; }
	public string beginTime { get; set; }
	public string endTime { get; set; }

	/// <summary>
	/// Inside the window; an empty bound is open.
	/// </summary>
	public bool IsInTime(DateTime now) {
		return MiscUtilities.IsInTime(now, beginTime, endTime);
	}
}
