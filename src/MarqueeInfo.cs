using System;

/// <summary>
/// A news ticker text and its time window in server time.
/// </summary>
public class MarqueeInfo {
	public string marquee { get; set; }
	public string beginTime { get; set; }
	public string endTime { get; set; }

	public bool IsInTime(DateTime now) {
		return MiscUtilities.IsInTime(now, beginTime, endTime);
	}
}
