// Stand-in for the game's server: a guild's dungeon (guildDungeons of its state: zones with their
// boss's hp), the members' damage to it (dungeonDamage), its booty (booty: stock and the members
// waiting for each; bootyLogs: who got what) and the players' knight teams for it. Entering a zone
// takes one of the player's tries a day (DP, guildRules.dungeonTries to start with) and notes the
// zone's stage (GuildDungeon.json of the game's design tables) as the stage being played, at no AP.
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The entries of that list of the player's guild, each without its guildID.</summary>
        List<JsonData> OfGuild(string list, JsonData user)
        {
            List<JsonData> found = new List<JsonData>();
            foreach (JsonData e in State[list])
                if ((string)e["guildID"] == (string)user["guildID"])
                {
                    JsonData copy = JsonMapper.ToObject(Json(e));
                    copy.Remove("guildID");
                    found.Add(copy);
                }
            return found;
        }

        /// <summary>A player as the dungeon's lists show one: name, leader unit, avatar.</summary>
        JsonData Player(string uid, JsonData into)
        {
            JsonData u = User(uid), avatar = Obj();
            avatar["UID"] = uid;
            avatar["name"] = (string)u["avatar"]["name"];
            into["name"] = (string)u["avatar"]["name"];
            into["leader"] = (int)u["team"]["t" + (int)u["teamCurrent"]][0];
            into["avatar"] = avatar;
            return into;
        }

        static JsonData ArrayOf(List<JsonData> list)
        {
            JsonData a = Arr();
            foreach (JsonData e in list) a.Add(e);
            return a;
        }

        int Tries(JsonData user) { return user.ContainsKey("DP") ? (int)user["DP"] : (int)State["guildRules"]["dungeonTries"]; }

        /// <summary>The zones of the player's guild's dungeon and the player's tries left today.</summary>
        [Call]
        string GetGuildDungeon(JsonData req)
        {
            JsonData user = Member(req, true), result = Obj();
            result["DP"] = Tries(user);
            result["dungeons"] = ArrayOf(OfGuild("guildDungeons", user));
            return result.ToJson();
        }

        /// <summary>Each member's damage to each zone, the highest first.</summary>
        [Call]
        string GetGuildDungeonDamageRank(JsonData req)
        {
            List<JsonData> ranks = OfGuild("dungeonDamage", Member(req, true));
            ranks.Sort((a, b) => ((int)b["damage"]).CompareTo((int)a["damage"]));
            foreach (JsonData r in ranks)
            {
                Player((string)r["UID"], r);
                r.Remove("UID");
            }
            return ArrayOf(ranks).ToJson();
        }

        /// <summary>Who got which booty, the latest first.</summary>
        [Call]
        string GetGuildBootyLogs(JsonData req)
        {
            List<JsonData> logs = OfGuild("bootyLogs", Member(req, true));
            logs.Sort((a, b) => Int(b, "time").CompareTo(Int(a, "time")));
            foreach (JsonData l in logs)
            {
                l["name"] = (string)User((string)l["UID"])["avatar"]["name"];
                l.Remove("UID");
            }
            return ArrayOf(logs).ToJson();
        }

        /// <summary>The guild's booty stock, each with the members waiting for it, first in line first.</summary>
        [Call]
        string GetGuildBootyNum(JsonData req)
        {
            List<JsonData> stock = OfGuild("booty", Member(req, true));
            foreach (JsonData s in stock)
            {
                JsonData queue = Arr();
                foreach (JsonData uid in s["register"]) queue.Add(Player((string)uid, Obj()));
                s["register"] = queue;
            }
            return ArrayOf(stock).ToJson();
        }

        /// <summary>Enters an open zone of the player's guild with a knight team that has units, for one try: its stage is noted.</summary>
        [Call]
        string EnterDungeon(JsonData req)
        {
            JsonData user = Member(req, true);
            JsonData zone = null;
            foreach (JsonData d in State["guildDungeons"])
                if ((string)d["guildID"] == (string)user["guildID"] && (string)d["uuid"] == Str(req, "dungeonUID")) zone = d;
            if (zone == null || !(bool)zone["available"]) throw new Refused("error_DungeonClosed");
            if (Tries(user) <= 0) throw new Refused("error_NoDungeonTries");
            string team = "kt" + Int(req, "team");
            if (!user.ContainsKey("knightGVETeam") || !user["knightGVETeam"].ContainsKey(team) || user["knightGVETeam"][team].Count == 0)
                throw new Refused("TeamSizeCanNotBeZero");
            user["DP"] = Tries(user) - 1;
            user["dungeonUID"] = (string)zone["uuid"];
            JsonData design = Row(Table("GuildDungeon.json"), "id", (int)zone["dungeonID"]);
            NoteStage(user, (int)design["PVE_quest_id"], (int)design["PVE_stage_id"], 0, 0, 0, 0);
            return "ok";
        }

        /// <summary>The fight in the zone "dungeonUID" goes on from now.</summary>
        [Call]
        string UpdatePlayerEndTime(JsonData req)
        {
            foreach (JsonData d in State["guildDungeons"])
                if ((string)d["uuid"] == Str(req, "dungeonUID"))
                {
                    d["lastFight"] = Clock();
                    return "ok";
                }
            throw new Refused("error_DungeonClosed");
        }

        /// <summary>The player's dungeon knight teams (of the player's own units) and the chosen one.</summary>
        [Call]
        string CommitKnightGVETeam(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            JsonData teams = req["knightGVETeam"];
            foreach (string key in teams.Keys)
                foreach (JsonData id in teams[key])
                {
                    bool owned = false;
                    foreach (JsonData u in user["units"]) owned |= (int)u["id"] == (int)id;
                    if (!owned) throw new Refused("error_NotOwnUnit");
                }
            user["knightGVETeam"] = teams;
            user["knightGVETeamCurrent"] = Int(req, "knightGVETeamCurrent");
            return "ok";
        }
    }
}
