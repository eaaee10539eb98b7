using UnityEngine;

/// <summary>
/// The song being sung on the field: its skill, its singer, where and from which turn, and its
/// effect. While it lasts, its buffs work on the units its usage reaches and its music plays.
/// </summary>
public class LiveTactics {
	public bool isSinging;
	public Skill SongSKill;
	public Unit UseUnit;
	public Point SingPos;
	public int ActiveTurn;
	private GameObject skillFX;

	public void StartSinging(Skill song, Unit singer, Point pos, int turn) {
		isSinging = true;
		SongSKill = song;
		UseUnit = singer;
		SingPos = pos;
		ActiveTurn = turn;
	}

	/// <summary>
	/// Ends the song: its effect and the units' song buff effects go, the stage's music comes back.
	/// </summary>
	public void StopSinging() {
		if (!isSinging) {
			return;
		}
		isSinging = false;
		if (skillFX != null) {
			Object.Destroy(skillFX);
		}
		foreach (Unit u in SceneController.GetInstance().Units) {
			foreach (BuffEffect e in u.songBuffsEffect.Values) {
				e.BuffFX.CloseBuff();
			}
			u.songBuffsEffect.Clear();
		}
		QuestObject quest = SceneController.GetInstance().quest;
		if (quest != null && !string.IsNullOrEmpty(quest.BGM)) {
			MusicManager.play("BGM/" + quest.BGM, 1f, 0f);
		}
		UseUnit = null;
		SongSKill = null;
	}

	/// <summary>
	/// Shows the song's effect on the singer and plays its music.
	/// </summary>
	public void CreateSkillFX(GameObject fx, string bgm, Transform singer) {
		skillFX = fx;
		fx.transform.parent = singer;
		fx.transform.localPosition = Vector3.zero;
		if (!string.IsNullOrEmpty(bgm)) {
			MusicManager.play(bgm, 1f, 0f);
		}
	}
}
