/*
 * Data types for guild arena state: per-guild score and defence, arena event entries and chat
 * lines compared by value, and KnightGuildArenaData, which holds the current snapshot. Its array
 * properties store copies in lists and remember the time of the last element, and SetNewData
 * merges a newer snapshot into this one.
 */
using System.Collections.Generic;

public class AttackInfo
{
	public bool beAttacked { get; set; }
	public int enemyNum { get; set; }
}

public class GuildArenaData
{
	public string name { get; set; }
	public int score { get; set; }
	public int maxDeffence { get; set; }
	public int curDeffence { get; set; }
}

public class GuildArenaInfo
{
	public ArenaInfoGuild guild { get; set; }
	public ArenaInfoType type { get; set; }
	public string mainUser { get; set; }
	public string subUser { get; set; }
	public int value { get; set; }
	public long time { get; set; }

	/// <summary>
	/// Two entries match when type, both users, value and time agree; guild is not compared.
	/// </summary>
	public override bool Equals (object obj)
	{
		var other = obj as GuildArenaInfo;
		if(other == null) {
			return false;
		}
		bool ret = true;
		ret &= other.type == type && other.mainUser == mainUser 
			&& other.subUser == subUser && other.value == value && other.time == time;
		
		return ret;
	}
}

public class GuildChat
{
	public string name { get; set; }
	public string text { get; set; }
	public long time { get; set; }

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
	/// <returns>True if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, false.</returns>
	public override bool Equals (object obj)
	{
		var other = obj as GuildChat;
		if(other == null) {
			return false;
		}
		return other.name == name && other.text == text && other.time == time;
	}
}

public class KnightGuildArenaData
{
	const int MaxChatLine = 100;
	const int ManInfoLine = 20;

	List<GuildChat> guildChatList;
	List<GuildArenaInfo> guildArenaInfoList;
	/// <summary>
	/// Set from the last element of the latest array, so it is the newest time only if the array
	/// arrives in time order.
	/// </summary>
	long lastGuildChatTime;
	long lastGuildArenaInfoTime;

	int lastguildChatListIdx = -1;
	int lastguildArenaInfoListIdx = -1;

	public int enemyNum { get; set; }
	public GuildArenaData ourArenaData { get; set; }
	public GuildArenaData enemyArenaData { get; set; }
	public long leftTime { get; set; }

	public long LastGuildChatTime {
		get {
			return lastGuildChatTime;
		}
	}

	public long LastGuildArenaInfoTime {
		get {
			return lastGuildArenaInfoTime;
		}
	}

	public GuildChat[] guildChatArrary {
		get {
			// Returns a copy, and an empty array rather than null before any set.
			return guildChatList != null ? guildChatList.ToArray() : new GuildChat[0];
		}

		set {
			// Copies the array; an empty one leaves lastGuildChatTime at its earlier value.
			guildChatList = new List<GuildChat>(value);
			if(guildChatList.Count > 0) {
				lastGuildChatTime = guildChatList[guildChatList.Count - 1].time;
			}
		}
	}

	public GuildArenaInfo[] guildArenaInfoArray {
		get {
			return guildArenaInfoList != null ? guildArenaInfoList.ToArray() : new GuildArenaInfo[0];
		}

		set {
			guildArenaInfoList = new List<GuildArenaInfo>(value);
			if(guildArenaInfoList.Count > 0) {
				lastGuildArenaInfoTime = guildArenaInfoList[guildArenaInfoList.Count - 1].time;
			}
		}
	}

	/// <summary>
	/// enemyNum is always taken; the arena data only when non-null. Because the array getters never
	/// return null, both lists are always replaced, with empty ones if data had none. leftTime is
	/// not copied.
	/// </summary>
	public void SetNewData(KnightGuildArenaData data)
	{
		enemyNum = data.enemyNum;
		if(data.ourArenaData != null) {
			ourArenaData = data.ourArenaData;
		}
		if(data.enemyArenaData != null) {
			enemyArenaData = data.enemyArenaData;
		}
		if(data.guildChatArrary != null) {
			guildChatArrary = data.guildChatArrary;
		}
		if(data.guildArenaInfoArray != null) {
			guildArenaInfoArray = data.guildArenaInfoArray;
		}
	}
}
