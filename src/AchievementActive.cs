/// <summary>
/// A guild's progress on one achievement: num of max, and whether it is reached.
/// </summary>
public class AchievementActive {
	public int id { get; set; }
	public bool active { get; set; }
	public int num { get; set; }
	public int max { get; set; }
}
