using System;
using System.Globalization;

/// <summary>
/// A time window: from dateBegin to dateEnd ("yyyy-MM-dd HH:mm:ss", empty for no bound), and on
/// each of its days from hourBegin to hourEnd.
/// </summary>
public class TimePeriod {
	public string dateBegin;
	public string dateEnd;
	public int hourBegin = 0;
	public int hourEnd = 24;

	public bool IsInTime(DateTime time) {
		return time >= GetBeginTime() && time < GetEndTime() && time.Hour >= hourBegin && time.Hour < hourEnd;
	}

	public DateTime GetBeginTime() {
		return string.IsNullOrEmpty(dateBegin) ? DateTime.MinValue : Parse(dateBegin);
	}

	/// <summary>
	/// The end of the window; no end date is the end of time.
	/// </summary>
	public DateTime GetEndTime() {
		return string.IsNullOrEmpty(dateEnd) ? DateTime.MaxValue : Parse(dateEnd);
	}

	private static DateTime Parse(string date) {
		return DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}
}
