using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The player's guild dungeon fights: which dungeon the player is fighting in, if any, and the
/// server calls of such a fight.
/// </summary>
public class GuildDungeonSystem {
	private string battlingDungeonUID = string.Empty;

	public bool IsInDungeonBattle() {
		return !string.IsNullOrEmpty(battlingDungeonUID);
	}

	public string GetBattlingDungeonUID() {
		return battlingDungeonUID;
	}

	public void ClearBattleState() {
		battlingDungeonUID = string.Empty;
	}

	/// <summary>
	/// Tells the server the player's fight in the dungeon goes on from now.
	/// </summary>
	public IEnumerator UpdatePlayerEndTime(KnightGuildDungeonResponseObject response) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("dungeonUID", battlingDungeonUID);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("UpdatePlayerEndTime", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		response.Read(SRO);
	}
}
