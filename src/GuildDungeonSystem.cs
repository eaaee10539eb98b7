using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The player's guild's dungeons: their zones, the members' damage ranking, the booty (its stock,
/// who waits for it, who got it), entering a zone, and which dungeon the player is fighting in, if
/// any, with the server calls of such a fight. Each call fills its part once answered.
/// </summary>
public class GuildDungeonSystem {
	private string battlingDungeonUID = string.Empty;
	private GuildDungeonData[] dungeons = new GuildDungeonData[0];
	private DungeonDamageRankData[] damageRanks = new DungeonDamageRankData[0];
	private BootyLog[] bootyLogs = new BootyLog[0];
	private BootyStock[] booty = new BootyStock[0];

	/// <summary>
	/// The stock of one kind of booty and the players waiting for it, first in line first.
	/// </summary>
	private class BootyStock {
		public string type { get; set; }
		public int item { get; set; }
		public int num { get; set; }
		public RegisterBootyData[] register { get; set; }
	}

	private class DungeonList {
		public int DP { get; set; }
		public GuildDungeonData[] dungeons { get; set; }
	}

	public GuildDungeonData[] GetAllGuildDungeonData() {
		return dungeons;
	}

	public DungeonDamageRankData[] GetDungeonDamageRankDataList() {
		return damageRanks;
	}

	public BootyLog[] GetBootyLogData() {
		return bootyLogs;
	}

	/// <summary>
	/// How many of that booty the guild holds.
	/// </summary>
	public int GetBootyNum(string type, int item) {
		BootyStock stock = System.Array.Find(booty, b => b.type == type && b.item == item);
		return stock != null ? stock.num : 0;
	}

	/// <summary>
	/// The players waiting for that booty; null when none is listed.
	/// </summary>
	public RegisterBootyData[] GetRegisterBootyData(string type, int item) {
		BootyStock stock = System.Array.Find(booty, b => b.type == type && b.item == item);
		return stock != null ? stock.register : null;
	}

	/// <summary>
	/// The guild's dungeon zones, and the player's dungeon tries left today (UserData.DP).
	/// </summary>
	public IEnumerator GetGuildDungeonData(KnightGuildDungeonResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GetGuildDungeon", null, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			DungeonList list = JsonMapper.ToObject<DungeonList>(SRO.Result);
			dungeons = list.dungeons;
			ClientData.instance.UserData.DP = list.DP;
		}
		response.Read(SRO);
	}

	/// <summary>
	/// The members' damage to the guild's dungeons, the highest first.
	/// </summary>
	public IEnumerator GetGuildDungeonDamageRank(KnightGuildDungeonResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GetGuildDungeonDamageRank", null, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			damageRanks = JsonMapper.ToObject<DungeonDamageRankData[]>(SRO.Result);
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Who got which booty, the latest first.
	/// </summary>
	public IEnumerator GetGuildBootyLogs(KnightGuildDungeonResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GetGuildBootyLogs", null, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			bootyLogs = JsonMapper.ToObject<BootyLog[]>(SRO.Result);
		}
		response.Read(SRO);
	}

	/// <summary>
	/// The guild's booty stock and who waits for each.
	/// </summary>
	public IEnumerator GetGuildBootyNumData(KnightGuildDungeonResponseObject response) {
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("GetGuildBootyNum", null, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		if (!SRO.IsFailed) {
			booty = JsonMapper.ToObject<BootyStock[]>(SRO.Result);
		}
		response.Read(SRO);
	}

	/// <summary>
	/// Enters the zone dungeonUID with the knight team teamIdx; once the server lets the player in
	/// (a try is spent), the fight is this zone's and its stage is the one QuestPassData names.
	/// </summary>
	public IEnumerator EnterDungeon(KnightGuildDungeonResponseObject response, string dungeonUID, int teamIdx) {
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("dungeonUID", dungeonUID);
		param.Add("team", teamIdx);
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = Call("EnterDungeon", param, SRO);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		GuildDungeonData dungeon = System.Array.Find(dungeons, d => d.uuid == dungeonUID);
		GuildDungeonDesignData design = dungeon != null ? ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(dungeon.dungeonID) : null;
		if (!SRO.IsFailed && design != null) {
			battlingDungeonUID = dungeonUID;
			QuestPassData.AreaID = design.PVE_quest_id;
			QuestPassData.StageID = design.PVE_stage_id;
			QuestPassData.difficulty = 0;
			QuestPassData.isPreview = false;
			ClientData.instance.UserData.DP--;
		}
		response.Read(SRO);
	}

	/// <summary>
	/// A call for the player in the player's guild.
	/// </summary>
	private IEnumerator Call(string name, Dictionary<string, object> param, ServerResponseObject SRO) {
		if (param == null) {
			param = new Dictionary<string, object>();
		}
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("guildID", ClientData.instance.UserData.guildID);
		return ServerUtil.RESTCall(name, param, SRO);
	}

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

/// <summary>
/// A zone of the guild's dungeon: which design (dungeonID), the boss's hp left, its room for the
/// extra mode (0 for none), whether it can be entered, and until when (seconds since 1970, Japan
/// time) its extra reward lasts.
/// </summary>
public class GuildDungeonData {
	public string uuid { get; set; }
	public int dungeonID { get; set; }
	public int hp { get; set; }
	public int room { get; set; }
	public bool available { get; set; }
	public long extraRewardLimit { get; set; }
}

/// <summary>
/// A member's damage to a zone (dungeonID), with the member's name, leader unit and avatar.
/// </summary>
public class DungeonDamageRankData {
	public string name { get; set; }
	public int leader { get; set; }
	public AvatarObject avatar { get; set; }
	public float damage { get; set; }
	public int dungeonID { get; set; }
}

/// <summary>
/// A booty a member got: who, what (type and item) and how many, and when (seconds since 1970).
/// </summary>
public class BootyLog {
	public string name { get; set; }
	public string type { get; set; }
	public int item { get; set; }
	public int itemCount { get; set; }
	public long time { get; set; }
}

/// <summary>
/// A member waiting for a booty: name, leader unit and avatar.
/// </summary>
public class RegisterBootyData {
	public string name { get; set; }
	public int leader { get; set; }
	public AvatarObject avatar { get; set; }
}
