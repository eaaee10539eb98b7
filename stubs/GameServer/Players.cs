// Stand-in for the game's server: other players' avatars and data, as guild and friend lists show them.
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The fields of each collection a client may leave out of another player's data.</summary>
        static readonly Dictionary<string, string[]> Collections = new Dictionary<string, string[]>
        {
            { "Guild", new[] { "guild", "guildID", "guildJob", "guildActive", "guildPoint", "guildActivityPoint" } },
            { "PVP", new[] { "wins", "loses", "ranking" } },
            { "Stage", new[] { "questComplete", "questProgress", "stageCache" } },
            { "Item", new[] { "items" } },
            { "Team", new[] { "team", "teamCap", "teamCurrent" } },
            { "Units", new[] { "units", "unitCap", "unitsLibrary" } },
            { "Skills", new[] { "skills", "skillObjs" } },
            { "Gold", new[] { "gold" } },
            { "Gem", new[] { "gem", "igem", "agem" } },
            { "Friends", new[] { "friends", "friendCap", "allyCoolDownSecs" } },
            { "UserData", new[] { "AP", "lastAPUpdate", "karma", "eventQueue" } },
        };

        /// <summary>The avatars (id and name) of the known players among UIDs.</summary>
        [Call]
        string GetAvatars(JsonData req)
        {
            JsonData list = Arr();
            foreach (JsonData uid in req["UIDs"])
                foreach (JsonData u in State["users"])
                    if ((string)u["UID"] == (string)uid)
                    {
                        JsonData a = Obj();
                        a["UID"] = (string)uid;
                        a["name"] = (string)u["avatar"]["name"];
                        list.Add(a);
                    }
            return list.ToJson();
        }

        /// <summary>The data of the known players among UIDs, without the collections named in "ignore".</summary>
        [Call]
        string GetUserDataList(JsonData req)
        {
            JsonData list = Arr();
            foreach (JsonData uid in req["UIDs"])
                foreach (JsonData u in State["users"])
                    if ((string)u["UID"] == (string)uid)
                    {
                        JsonData copy = JsonMapper.ToObject(Json(u));
                        foreach (JsonData name in req["ignore"])
                            if (Collections.TryGetValue((string)name, out string[] fields))
                                foreach (string f in fields) if (copy.ContainsKey(f)) copy.Remove(f);
                        list.Add(copy);
                    }
            return list.ToJson();
        }
    }
}
