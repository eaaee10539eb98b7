using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The player's guild arena fights: whether one is going on, and the call that ends it.
/// </summary>
public class KnightGuildArenaSystem {
	private bool battling;

	public bool IsBattling() {
		return battling;
	}

	/// <summary>
	/// Ends the arena fight on the server with the units' HP and the battle log.
	/// </summary>
	public IEnumerator GvGBattleEnd(KnightGuildArenaResponseObject response, List<StageClearPanel.RemainedHP> hpList, string battleLog) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("hpList", hpList);
		param.Add("btlog", battleLog);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GvGBattleEnd", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		response.Success = !SRO.IsFailed;
		response.Retry = SRO.IsDisconnect;
		response.Message = SRO.Result;
		battling = !response.Success;
	}
}
