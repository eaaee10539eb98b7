using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle's result: cleared or failed, what the server gave for it and the time it took; OK
/// goes back to the lobby (to the title's loading screen after the tutorial, which is then over; to
/// the guild arena after an arena fight).
/// </summary>
public class StageClearPanel : MonoBehaviour {
	/// <summary>
	/// A unit of the player's side and the HP it ended with.
	/// </summary>
	public class RemainedHP {
		public int unitID;
		public int hp;
	}

	public UILabel TitleLabel;
	public UILabel RewardLabel;
	public UILabel TimeLabel;

	/// <summary>
	/// Every unit of the player's own that the player's side brought (not a borrowed one), fallen ones at 0.
	/// </summary>
	public static List<RemainedHP> GetAllRemainedHPList() {
		List<RemainedHP> list = new List<RemainedHP>();
		foreach (Unit u in SceneController.GetInstance().FieldUnits) {
			if (u != null && u.Team == (int)GameState.Turn.Player && !u.isBorrowed) {
				RemainedHP r = new RemainedHP();
				r.unitID = u.UnitID;
				r.hp = Mathf.Max(0, (int)u.HP);
				list.Add(r);
			}
		}
		return list;
	}

	/// <summary>
	/// The result, what the server gave and the battle's time in seconds (as minutes:seconds).
	/// </summary>
	public void Show(bool cleared, string reward, int seconds) {
		TitleLabel.text = Caption.Get(cleared ? "StageClear" : "StageFailed");
		RewardLabel.text = reward;
		TimeLabel.text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
		gameObject.SetActive(true);
	}

	public void OnClickOK() {
		SceneController.GetInstance().ReleaseVFXCache();
		if (GlobalStates.tutorial) {
			GlobalStates.tutorial = false;
			InitPrefab.Close();
			Application.LoadLevel("Op");
		}
		else if (ClientData.instance.kgArena.IsBattleEnded()) {
			Application.LoadLevel("GuildArena");
		}
		else {
			Application.LoadLevel("UISystem");
		}
	}
}
