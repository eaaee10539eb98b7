using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The player's guild arena: whether the player is in it, its data (the two guilds, the time left,
/// the chat and the log), the attack on the enemy guild (its wait, the match, the fight and its
/// result), the team's rest, and the server calls of all these.
/// </summary>
public class KnightGuildArenaSystem {
	private bool battling;
	private bool attacking;
	private bool battleEnded;
	private bool inActivity;
	private KnightGuildArenaData arenaData = new KnightGuildArenaData();
	private KnightGuildArenaBattleResult battleResult;
	private float dataTime;
	private float attackWaitEnd;
	private float teamCoolDownEnd;

	public bool IsBattling() {
		return battling;
	}

	public bool IsAttacking() {
		return attacking;
	}

	/// <summary>
	/// An arena fight has ended and its result is still to be fetched in the arena.
	/// </summary>
	public bool IsBattleEnded() {
		return battleEnded;
	}

	/// <summary>
	/// The player has entered the arena and it has not ended.
	/// </summary>
	public bool CheckInActivity() {
		return inActivity;
	}

	public KnightGuildArenaData GetArenaData() {
		return arenaData;
	}

	public KnightGuildArenaBattleResult GetBattleResult() {
		return battleResult;
	}

	/// <summary>
	/// The arena's seconds left: the server's figure, counted down on this device since it came.
	/// </summary>
	public long GetArenaLeftTime() {
		return System.Math.Max(0, arenaData.leftTime - (long)(Time.time - dataTime));
	}

	/// <summary>
	/// The seconds left of the attack's wait for a match; below 0 once it has run out.
	/// </summary>
	public long GetClientAttackWaitLeftTime() {
		return (long)Mathf.Floor(attackWaitEnd - Time.time);
	}

	/// <summary>
	/// The seconds the player's team still rests after a fight.
	/// </summary>
	public long GetTeamCoolDownLeftTime() {
		return System.Math.Max(0, (long)Mathf.Ceil(teamCoolDownEnd - Time.time));
	}

	/// <summary>
	/// Forgets the arena's data, the attack and the last result (not whether the player is in it).
	/// </summary>
	public void Clear() {
		arenaData = new KnightGuildArenaData();
		battleResult = null;
		attacking = false;
		battleEnded = false;
	}

	public IEnumerator EnterArena(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGEnter", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			SetData(SRO.Result);
			inActivity = true;
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Fetches the arena's data again.
	/// </summary>
	public IEnumerator AskServer(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGState", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			SetData(SRO.Result);
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Attacks the enemy guild: the server gives the seconds to wait for a match.
	/// </summary>
	public IEnumerator AttackGuild(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGAttack", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			attacking = true;
			attackWaitEnd = Time.time + (int)JsonMapper.ToObject(SRO.Result)["attackWait"];
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Asks whether the attack has its match (Args[0]); a match sets up its stage and the fight.
	/// </summary>
	public IEnumerator ArenaBattleMatch(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGMatch", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		bool enter = false;
		if (!SRO.IsFailed) {
			JsonData match = JsonMapper.ToObject(SRO.Result);
			enter = (bool)match["enter"];
			if (enter) {
				QuestPassData.AreaID = (int)match["areaID"];
				QuestPassData.StageID = (int)match["stageID"];
				QuestPassData.difficulty = 0;
				attacking = false;
				battling = true;
			}
		}
		response.Read(SRO, enter);
	}

	/// <summary>
	/// Asks the server to end the arena; while it still has time, that time is read again instead.
	/// </summary>
	public IEnumerator AskArenaEnd(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGEnd", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		response.Read(SRO);
		if (!SRO.IsFailed) {
			JsonData end = JsonMapper.ToObject(SRO.Result);
			response.Success = (bool)end["end"];
			inActivity = !response.Success;
			if (!response.Success) {
				arenaData.leftTime = (int)end["leftTime"];
				dataTime = Time.time;
				response.ReloadData = true;
			}
		}
	}

	public IEnumerator AskTeamCoolDown(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGTeamCoolDown", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			teamCoolDownEnd = Time.time + (int)JsonMapper.ToObject(SRO.Result)["coolDown"];
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Fetches the result of the player's last arena fight.
	/// </summary>
	public IEnumerator AskBattleResult(KnightGuildArenaResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GvGBattleResult", SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			battleResult = JsonMapper.ToObject<KnightGuildArenaBattleResult>(SRO.Result);
			battleEnded = false;
		}
		response.Read(SRO);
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
		response.Read(SRO);
		battling = !response.Success;
		battleEnded = response.Success;
	}

	/// <summary>
	/// A call with the player's UID.
	/// </summary>
	private IEnumerator Call(string method, ServerResponseObject SRO) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		return ServerUtil.RESTCall(method, param, SRO);
	}

	/// <summary>
	/// Takes the server's arena data in, its time left from now.
	/// </summary>
	private void SetData(string json) {
		KnightGuildArenaData data = JsonMapper.ToObject<KnightGuildArenaData>(json);
		arenaData.SetNewData(data);
		arenaData.leftTime = data.leftTime;
		dataTime = Time.time;
	}
}
