using UnityEngine;

/// <summary>
/// A guild achievement's card on the guild info page: its name and the guild's progress on it,
/// with a mark once it is reached.
/// </summary>
public class KnigthsAchievementObject : MonoBehaviour {
	public UILabel nameLabel;
	public UILabel progressLabel;
	public GameObject reachedMark;

	[HideInInspector]
	public GuildAchievement achievement;

	/// <summary>
	/// null leaves the card empty and hidden.
	/// </summary>
	public void Setup(GuildAchievement _achievement) {
		achievement = _achievement;
		if (achievement == null) {
			gameObject.SetActive(false);
			return;
		}
		nameLabel.text = Caption.Get("GuildAchievement_" + achievement.id);
	}

	public void SetActive(bool active, int num, int max) {
		progressLabel.text = num + "/" + max;
		reachedMark.SetActive(active);
	}
}
