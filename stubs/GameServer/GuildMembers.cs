// Stand-in for the game's server: a guild seen from inside (its members and their jobs, the leader's
// requests to join, the chat board) and friend requests, from the users, guilds, guildRequests,
// guildBoard and friendRequests of its state. A guild job may do what guildRules.permission lists
// for it, and only to a member of a lower job.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        static readonly string[] Jobs = { "president", "vice-president", "member" };

        /// <summary>The player, who must be in a guild (that one, where guildID is given): else the call is refused, failing or (Broken) with the reason as its answer.</summary>
        JsonData Member(JsonData req, bool failing = false)
        {
            JsonData user = User(Str(req, "UID"));
            string gid = (string)user["guildID"];
            if (gid == "" || (req.ContainsKey("guildID") && Str(req, "guildID") != gid))
            {
                if (failing) throw new Refused("error_NotInGuild");
                throw new Broken("error_NotInGuild");
            }
            return user;
        }

        /// <summary>The player's guild job may do that action.</summary>
        bool May(JsonData user, string action)
        {
            foreach (JsonData a in State["guildRules"]["permission"][(string)user["guildJob"]]) if ((string)a == action) return true;
            return false;
        }

        /// <summary>Another member of the player's guild with a lower job, which the player's job may act on, or a refusal.</summary>
        JsonData Subordinate(JsonData user, string target, string action)
        {
            if (!May(user, action)) throw new Broken("error_GuildPermission");
            JsonData other = User(target);
            if ((string)other["guildID"] != (string)user["guildID"] || other == user) throw new Broken("error_NotGuildMember");
            if (Array.IndexOf(Jobs, (string)other["guildJob"]) <= Array.IndexOf(Jobs, (string)user["guildJob"])) throw new Broken("error_GuildPermission");
            return other;
        }

        static string Clock() { return DateTime.UtcNow.AddHours(9).ToString("yyyy-MM-dd HH:mm:ss"); }

        /// <summary>The UIDs of the guild's members, by job and then by UID, paged.</summary>
        [Call]
        string ListGuildMembers(JsonData req)
        {
            string gid = Str(req, "guildID");
            if (Guild(gid) == null) throw new Refused("error_NoGuild");
            List<JsonData> found = new List<JsonData>();
            foreach (JsonData u in State["users"]) if (u.ContainsKey("guildID") && (string)u["guildID"] == gid) found.Add(u);
            found.Sort((a, b) => Array.IndexOf(Jobs, (string)a["guildJob"]) != Array.IndexOf(Jobs, (string)b["guildJob"])
                ? Array.IndexOf(Jobs, (string)a["guildJob"]).CompareTo(Array.IndexOf(Jobs, (string)b["guildJob"]))
                : string.CompareOrdinal((string)a["UID"], (string)b["UID"]));
            List<JsonData> uids = found.ConvertAll(u => u["UID"]);
            return Page(req, uids);
        }

        /// <summary>Removes a member of a lower job from the guild.</summary>
        [Call]
        string KickFromGuild(JsonData req)
        {
            JsonData user = Member(req);
            JsonData other = Subordinate(user, Str(req, "targetUID"), "KickFromGuild");
            JsonData g = Guild((string)user["guildID"]);
            other["guildID"] = "";
            other["guildJob"] = "";
            g["memberAmount"] = (int)g["memberAmount"] - 1;
            return "ok";
        }

        /// <summary>
        /// Gives a member of a lower job a job ("job"): "president" hands the guild over (the player becomes a
        /// member), "vice-president" and "member" need their own actions.
        /// </summary>
        [Call]
        string SetGuildJob(JsonData req)
        {
            JsonData user = Member(req);
            string job = Str(req, "job");
            string action = job == "president" ? "SetPresident" : job == "vice-president" ? "SetVicePresident" : job == "member" ? "SetMember" : null;
            if (action == null) return "error_NoGuildJob";
            JsonData other = Subordinate(user, Str(req, "targetUID"), action);
            other["guildJob"] = job;
            if (job == "president")
            {
                user["guildJob"] = "member";
                Guild((string)user["guildID"])["leaderID"] = (string)other["UID"];
            }
            return "ok";
        }

        [Call]
        string SetGuildSelfIntro(JsonData req)
        {
            Member(req)["selfIntro"] = Str(req, "msg");
            return "ok";
        }

        /// <summary>A friend request from "owner" to "target": "2" to oneself, "1" when one is waiting already, else "0".</summary>
        [Call]
        string Invite(JsonData req)
        {
            string owner = (string)User(Str(req, "owner"))["UID"], target = (string)User(Str(req, "target"))["UID"];
            if (owner == target) return "2";
            foreach (JsonData r in State["friendRequests"]) if ((string)r["owner"] == owner && (string)r["target"] == target) return "1";
            JsonData request = Obj();
            request["owner"] = owner;
            request["target"] = target;
            request["message"] = Str(req, "message");
            State["friendRequests"].Add(request);
            return "0";
        }

        /// <summary>The requests to join the player's guild, for a job that may answer them; paged.</summary>
        [Call]
        string ListGuildRequests(JsonData req)
        {
            JsonData user = Member(req, true);
            if (!May(user, "ReplyRequestJoinGuild")) throw new Refused("error_GuildPermission");
            string gid = (string)user["guildID"];
            List<JsonData> found = new List<JsonData>();
            foreach (JsonData r in State["guildRequests"])
                if ((string)r["guildID"] == gid)
                {
                    JsonData e = JsonMapper.ToObject(Json(r));
                    e["guildName"] = (string)Guild(gid)["name"];
                    found.Add(e);
                }
            return Page(req, found);
        }

        /// <summary>
        /// Accepts ("reply" true: they join, if the guild has room for all) or refuses (the requests go) the
        /// requests of "targetUIDArr" (a player who asks no more is passed over). A player who has joined a
        /// guild meanwhile is "error_HasGuild", and that request goes.
        /// </summary>
        [Call]
        string ReplyRequestJoinGuild(JsonData req)
        {
            JsonData user = Member(req);
            if (!May(user, "ReplyRequestJoinGuild")) return "error_GuildPermission";
            JsonData g = Guild((string)user["guildID"]);
            List<JsonData> targets = new List<JsonData>();
            foreach (JsonData uid in req["targetUIDArr"])
            {
                bool asked = false;
                foreach (JsonData r in State["guildRequests"]) asked |= (string)r["UID"] == (string)uid && (string)r["guildID"] == (string)g["guildID"];
                if (asked) targets.Add(User((string)uid));
            }
            JsonData result = Obj();
            result["result"] = "ok";
            result["members"] = Arr();
            if (!(bool)req["reply"])
            {
                foreach (JsonData t in targets) Drop("guildRequests", (string)t["UID"], (string)g["guildID"]);
                return result.ToJson();
            }
            foreach (JsonData t in targets)
                if ((string)t["guildID"] != "")
                {
                    Drop("guildRequests", (string)t["UID"], null);
                    return "error_HasGuild";
                }
            if ((int)g["memberAmount"] + targets.Count > (int)g["maxMemberAmount"]) return "error_GuildFull";
            foreach (JsonData t in targets)
            {
                Join(t, g, "member");
                result["members"].Add((string)t["UID"]);
            }
            return result.ToJson();
        }

        /// <summary>The guild's latest posts (skipping the "skip" newest), at most "limit", oldest first.</summary>
        [Call]
        string ListGuildBoard(JsonData req)
        {
            string gid = Str(req, "guildID");
            List<JsonData> posts = new List<JsonData>();
            foreach (JsonData p in State["guildBoard"]) if ((string)p["guildID"] == gid) posts.Add(p);
            int end = Math.Max(0, posts.Count - (req.ContainsKey("skip") ? Int(req, "skip") : 0));
            int limit = req.ContainsKey("limit") ? Int(req, "limit") : end;
            JsonData page = Arr();
            for (int i = Math.Max(0, end - limit); i < end; i++) page.Add(posts[i]);
            return page.ToJson();
        }

        /// <summary>A post of a member on the guild's board, with the poster's name, level, avatar and team.</summary>
        [Call]
        string PostGuildBoard(JsonData req)
        {
            JsonData user = Member(req);
            if (Str(req, "msg").Trim() == "") return "error_EmptyPost";
            JsonData post = Obj();
            post["UID"] = (string)user["UID"];
            post["msg"] = Str(req, "msg");
            post["guildID"] = (string)user["guildID"];
            post["type"] = Str(req, "type");
            post["name"] = Str(req, "name");
            post["lv"] = Int(req, "lv");
            post["avatarInfo"] = req["avatarInfo"];
            post["active"] = true;
            post["team"] = req["team"];
            post["createdAt"] = post["updatedAt"] = Clock();
            State["guildBoard"].Add(post);
            return "ok";
        }
    }
}
