using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A time window: from dateBegin to dateEnd ("yyyy-MM-dd HH:mm:ss", empty for no bound), and on
/// each of its weekdays (0 Sunday to 6 Saturday; all at first) from hourBegin to hourEnd.
/// </summary>
public class TimePeriod {
	public string dateBegin;
	public string dateEnd;
	public int hourBegin = 0;
	public int hourEnd = 24;
	public List<int> weekdays = new List<int> { 0, 1, 2, 3, 4, 5, 6 };

	public bool IsInTime(DateTime time) {
		return time >= GetBeginTime() && time < GetEndTime() && time.Hour >= hourBegin && time.Hour < hourEnd
			&& weekdays.Contains((int)time.DayOfWeek);
	}

	/// <summary>
	/// The window is well formed: its hours in order within the day, its end not before its begin.
	/// </summary>
	public bool IsValid() {
		return 0 <= hourBegin && hourBegin < hourEnd && hourEnd <= 24 && GetBeginTime() <= GetEndTime();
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
