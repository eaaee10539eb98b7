// Stand-in for the game's server: the guild arena (guildArena of its state). Guilds fight in pairs
// (guilds: each one's enemy, score and castle defence) until the arena's end (endTime; empty: the
// duration's seconds from the first call). A member attacks the enemy guild and waits attackWait
// seconds for a match, made while the enemy's castle stands; the fight is the arena's stage, and a
// win takes unitDamage from the enemy's defence, and adds it to the guild's score, for each unit
// left standing. After a fight the team rests teamRest seconds. The guilds' chat and the arena's
// log (chat, infos: the guild each line belongs to) are sent to the two guilds of a pair. Its clock
// is the game's: the wall time at the server's start, run on with the engine's time.
using System;
using System.Collections;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace GameServer
{
    public sealed partial class Server
    {
        JsonData Arena { get { return State["guildArena"]; } }

        readonly DateTime started = DateTime.UtcNow;

        DateTime ArenaClock() { return started.AddSeconds(Time.time); }

        long Now() { return new DateTimeOffset(ArenaClock()).ToUnixTimeSeconds(); }

        /// <summary>The arena's seconds left; 0 once over.</summary>
        long ArenaLeft()
        {
            JsonData a = Arena;
            if ((string)a["endTime"] == "") a["endTime"] = ArenaClock().AddSeconds(Int(a, "duration")).ToString("yyyy-MM-dd HH:mm:ss");
            DateTime end = DateTime.ParseExact((string)a["endTime"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return (bool)a["over"] ? 0 : Math.Max(0, (long)Math.Ceiling((end - ArenaClock()).TotalSeconds));
        }

        /// <summary>The player's guild's entry in the arena; a player whose guild is not in it is refused.</summary>
        JsonData ArenaGuild(JsonData user)
        {
            string id = user.ContainsKey("guildID") ? (string)user["guildID"] : "";
            foreach (JsonData g in Arena["guilds"]) if ((string)g["guildID"] == id) return g;
            throw new Refused("error_NotInArena");
        }

        JsonData ArenaEnemy(JsonData ours)
        {
            foreach (JsonData g in Arena["guilds"]) if ((string)g["guildID"] == (string)ours["enemy"]) return g;
            throw new Refused("error_NotInArena");
        }

        /// <summary>The arena as the player's guild sees it (a KnightGuildArenaData).</summary>
        string ArenaData(JsonData user)
        {
            JsonData ours = ArenaGuild(user), enemy = ArenaEnemy(ours), data = Obj(), chat = Arr(), infos = Arr();
            data["enemyNum"] = Guild((string)enemy["guildID"])["memberAmount"];
            data["ourArenaData"] = Side(ours);
            data["enemyArenaData"] = Side(enemy);
            data["leftTime"] = ArenaLeft();
            foreach (JsonData c in Arena["chat"])
                if ((string)c["guildID"] == (string)ours["guildID"]) chat.Add(Copy(c));
            foreach (JsonData i in Arena["infos"])
            {
                string g = (string)i["guildID"];
                if (g != (string)ours["guildID"] && g != (string)enemy["guildID"]) continue;
                JsonData info = Copy(i);
                info["guild"] = g == (string)ours["guildID"] ? 0 : 1;
                infos.Add(info);
            }
            data["guildChatArrary"] = chat;
            data["guildArenaInfoArray"] = infos;
            return data.ToJson();
        }

        JsonData Side(JsonData g)
        {
            JsonData side = Obj();
            side["name"] = Guild((string)g["guildID"])["name"];
            foreach (string key in new[] { "score", "maxDeffence", "curDeffence" }) side[key] = g[key];
            return side;
        }

        static JsonData Copy(JsonData d) { return JsonMapper.ToObject(d.ToJson()); }

        /// <summary>Enters the arena: its data; an arena that is over, or a player whose guild is not in it, is refused.</summary>
        [Call]
        string GvGEnter(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            if (ArenaLeft() == 0) throw new Refused("error_ArenaOver");
            return ArenaData(user);
        }

        [Call]
        string GvGState(JsonData req)
        {
            return ArenaData(User(Str(req, "UID")));
        }

        /// <summary>Attacks the enemy guild, while the arena goes on and the player's team is not resting: the seconds to wait for a match.</summary>
        [Call]
        string GvGAttack(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            ArenaGuild(user);
            if (ArenaLeft() == 0) throw new Refused("error_ArenaOver");
            if (TeamRest(user) > 0) throw new Refused("error_TeamResting");
            user["gvgAttack"] = true;
            JsonData reply = Obj();
            reply["attackWait"] = Arena["attackWait"];
            return reply.ToJson();
        }

        /// <summary>
        /// The attack's match: while the enemy's castle stands, the fight begins on the arena's stage
        /// (noted as the stage being played, at no AP); else no match ("enter" false).
        /// </summary>
        [Call]
        string GvGMatch(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            if (!user.ContainsKey("gvgAttack")) throw new Refused("error_NoAttack");
            JsonData enemy = ArenaEnemy(ArenaGuild(user)), reply = Obj();
            reply["enter"] = Int(enemy, "curDeffence") > 0;
            if (!(bool)reply["enter"]) return reply.ToJson();
            ((IDictionary)user).Remove("gvgAttack");
            JsonData battle = Obj(), stage = Obj();
            battle["enemy"] = enemy["guildID"];
            user["gvgBattle"] = battle;
            foreach (string key in new[] { "areaID", "stageID" }) stage[key] = reply[key] = Int(Arena["stage"], key);
            foreach (string key in new[] { "difficulty", "cost", "gold", "exp" }) stage[key] = 0;
            stage["confirmed"] = false;
            stage["chest"] = Arr();
            user["stageCache"] = stage;
            return reply.ToJson();
        }

        /// <summary>The arena fight is over (its result comes with CommitBattleResult): the team rests from now.</summary>
        [Call]
        string GvGBattleEnd(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            if (!user.ContainsKey("gvgBattle") || user["gvgBattle"].ContainsKey("ended")) throw new Refused("error_NoArenaBattle");
            user["gvgBattle"]["ended"] = true;
            user["gvgRestUntil"] = Now() + Int(Arena, "teamRest");
            return "{}";
        }

        long TeamRest(JsonData user)
        {
            return user.ContainsKey("gvgRestUntil") ? Math.Max(0, (long)user["gvgRestUntil"] - Now()) : 0;
        }

        [Call]
        string GvGTeamCoolDown(JsonData req)
        {
            JsonData reply = Obj();
            reply["coolDown"] = (int)TeamRest(User(Str(req, "UID")));
            return reply.ToJson();
        }

        /// <summary>
        /// The arena fight's result (from CommitBattleResult): a win takes unitDamage a unit left
        /// standing from the enemy's castle and adds it to the guild's score; the log notes the
        /// attack, or the enemy's defence. The stage is then over.
        /// </summary>
        string GvGCommit(JsonData user, JsonData req)
        {
            JsonData ours = ArenaGuild(user), enemy = ArenaEnemy(ours), info = Obj(), result = Obj();
            bool win = Str(req, "result") == "true";
            int standing = 0;
            foreach (JsonData hp in req["hpList"]) if (Int(hp, "hp") > 0) standing++;
            int value = win ? Math.Min(Int(enemy, "curDeffence"), standing * Int(Arena, "unitDamage")) : 0;
            enemy["curDeffence"] = Int(enemy, "curDeffence") - value;
            ours["score"] = Int(ours, "score") + value;
            string player = (string)user["avatar"]["name"], enemyName = (string)Guild((string)enemy["guildID"])["name"];
            info["guildID"] = win ? ours["guildID"] : enemy["guildID"];
            info["type"] = win ? 0 : 1;
            info["mainUser"] = win ? player : enemyName;
            info["subUser"] = win ? enemyName : player;
            info["value"] = value;
            info["time"] = Now();
            Arena["infos"].Add(info);
            result["win"] = win;
            result["enemy"] = enemyName;
            result["attackCastleValue"] = value;
            user["gvgResult"] = result;
            ((IDictionary)user).Remove("gvgBattle");
            ((IDictionary)user).Remove("stageCache");
            JsonData reply = Obj();
            reply["gold"] = 0;
            reply["exp"] = 0;
            return reply.ToJson();
        }

        [Call]
        string GvGBattleResult(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            if (!user.ContainsKey("gvgResult")) throw new Refused("error_NoArenaResult");
            return user["gvgResult"].ToJson();
        }

        /// <summary>Ends the arena once its time is up ("end" true); before, "end" false with the seconds left.</summary>
        [Call]
        string GvGEnd(JsonData req)
        {
            ArenaGuild(User(Str(req, "UID")));
            JsonData reply = Obj();
            long left = ArenaLeft();
            reply["end"] = left == 0;
            if (left > 0) reply["leftTime"] = left;
            else Arena["over"] = true;
            return reply.ToJson();
        }
    }
}
