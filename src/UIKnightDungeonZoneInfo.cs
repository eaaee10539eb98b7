using UnityEngine;

/// <summary>
/// A zone card of the guild dungeon page: the zone's name and banner, the boss's hp left (a bar,
/// or hp of the whole for the extra mode), the extra reward's time left and item, and whether the
/// zone is open. Clicking an open zone picks it for the team list.
/// </summary>
public class UIKnightDungeonZoneInfo : MonoBehaviour {
	public UILabel nameLabel;
	public UITexture bigPic;
	public UILabel ZoneTypeLabel;
	public UILabel progressNum;
	public UISlider progressSlider;
	public UILabel timeLable;
	public UILabel rewardLable;
	public GameObject normalMode;
	public GameObject extraMode;

	[HideInInspector]
	public bool bOpen;
	[HideInInspector]
	public int zoneId;
	[HideInInspector]
	public string zoneUID;
	[HideInInspector]
	public int extraRoomId;

	void OnClick() {
		if (!bOpen) {
			return;
		}
		KnightDungeonPage page = NGUITools.FindInParents<KnightDungeonPage>(gameObject);
		page.dungeonUID = zoneUID;
		page.stageId = zoneId;
		page.rightZoneNameLabel.text = nameLabel.text;
		page.OpenTeamList();
	}
}
