// Stand-in for the game's server: the knights guilds (founding, lists and search, requests to join,
// invites, the guild's own settings), from the guilds, requests and invites of its state.
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        JsonData Guild(string id)
        {
            foreach (JsonData g in State["guilds"]) if ((string)g["guildID"] == id) return g;
            return null;
        }

        static bool Full(JsonData g) { return (int)g["memberAmount"] >= (int)g["maxMemberAmount"]; }

        /// <summary>The player joins the guild with that job; their requests and invites go.</summary>
        void Join(JsonData user, JsonData g, string job)
        {
            user["guildID"] = (string)g["guildID"];
            user["guildJob"] = job;
            user["guildActive"] = true;
            user["joinDate"] = Clock();
            g["memberAmount"] = (int)g["memberAmount"] + 1;
            Drop("guildRequests", (string)user["UID"], null);
            Drop("guildInvites", (string)user["UID"], null);
        }

        /// <summary>Removes the player's entries of that list, of one guild or (null) of all; false when there was none.</summary>
        bool Drop(string list, string uid, string guildID)
        {
            JsonData kept = Arr();
            bool found = false;
            foreach (JsonData e in State[list])
            {
                bool match = (string)e["UID"] == uid && (guildID == null || (string)e["guildID"] == guildID);
                found |= match;
                if (!match) kept.Add(e);
            }
            State[list] = kept;
            return found;
        }

        /// <summary>Entries skip..skip+limit of the list ("limit" absent: all the rest).</summary>
        static string Page(JsonData req, List<JsonData> all)
        {
            int skip = req.ContainsKey("skip") ? Int(req, "skip") : 0;
            int limit = req.ContainsKey("limit") ? Int(req, "limit") : all.Count;
            JsonData page = Arr();
            for (int i = skip; i < all.Count && i < skip + limit; i++) page.Add(all[i]);
            return page.ToJson();
        }

        /// <summary>A game rule that stops the player founding a guild, or null.</summary>
        string CannotCreate(JsonData user)
        {
            if ((string)user["guildID"] != "") return "error_AlreadyInGuild";
            if ((int)user["gold"] < (int)State["guildRules"]["foundGold"]) return "error_NotEnoughGold";
            return null;
        }

        [Call]
        string CanCreateGuild(JsonData req)
        {
            return CannotCreate(User(Str(req, "UID"))) ?? "ok";
        }

        /// <summary>Founds the guild: the name must be new, the founding gold is charged, the player leads it.</summary>
        [Call]
        string CreateGuild(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            string name = Str(req, "guildName");
            string refused = CannotCreate(user);
            if (refused != null) return refused;
            if (name == "") return "error_KnightsName_empty";
            if (name.Length > (int)State["guildRules"]["nameLen"]) return "error_KnightsName_Limit";
            foreach (JsonData other in State["guilds"]) if ((string)other["name"] == name) return "error_KnightsName_Exist";

            JsonData g = Obj();
            g["guildID"] = "G" + (State["guilds"].Count + 1).ToString("0000");
            g["name"] = name;
            g["leaderID"] = (string)user["UID"];
            g["memberAmount"] = 0;
            g["maxMemberAmount"] = (int)State["guildRules"]["maxMembers"];
            g["direction"] = "Leisure";
            g["joinMethod"] = "Review";
            g["hireBoard"] = "";
            g["isHiring"] = true;
            g["rank"] = State["guilds"].Count + 1;
            g["level"] = 1;
            g["contribution"] = 0;
            g["activityPoint"] = 0;
            g["noticeBoard"] = "";
            g["iconID"] = Int(req, "iconID");
            g["createdAt"] = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            g["achievements"] = Arr();
            State["guilds"].Add(g);
            user["gold"] = (int)user["gold"] - (int)State["guildRules"]["foundGold"];
            Join(user, g, "president");
            return g.ToJson();
        }

        /// <summary>
        /// Guilds by id ("guildID", or the list "guildIDs" in its order), else all that have the exact name
        /// "guildName" and the "direction" and "joinMethod" given; paged by "skip" and "limit".
        /// </summary>
        [Call]
        string GetGuildList(JsonData req)
        {
            List<JsonData> found = new List<JsonData>();
            if (req.ContainsKey("guildIDs"))
            {
                foreach (JsonData id in req["guildIDs"]) if (Guild((string)id) != null) found.Add(Guild((string)id));
                return Page(req, found);
            }
            string id1 = Str(req, "guildID"), name = Str(req, "guildName"), direction = Str(req, "direction"), join = Str(req, "joinMethod");
            foreach (JsonData g in State["guilds"])
                if ((id1 == "" || (string)g["guildID"] == id1) && (name == "" || (string)g["name"] == name)
                    && (direction == "" || (string)g["direction"] == direction) && (join == "" || (string)g["joinMethod"] == join))
                    found.Add(g);
            return Page(req, found);
        }

        /// <summary>Guilds the player could join now: hiring and not full, the best ranked first.</summary>
        [Call]
        string GetRecommendedGuilds(JsonData req)
        {
            List<JsonData> found = new List<JsonData>();
            foreach (JsonData g in State["guilds"]) if ((bool)g["isHiring"] && !Full(g)) found.Add(g);
            found.Sort((a, b) => ((int)a["rank"]).CompareTo((int)b["rank"]));
            return Page(req, found);
        }

        /// <summary>A guild open to all ("Free") takes the player at once ("joined"); another gets the request ("ok").</summary>
        [Call]
        string RequestJoinGuild(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            JsonData g = Guild(Str(req, "guildID"));
            if ((string)user["guildID"] != "") return "error_AlreadyInGuild";
            if (g == null) return "error_NoGuild";
            if (!(bool)g["isHiring"]) return "error_GuildNotHiring";
            if (Full(g)) return "error_GuildFull";
            if ((string)g["joinMethod"] == "Free")
            {
                Join(user, g, "member");
                return "joined";
            }
            Drop("guildRequests", (string)user["UID"], (string)g["guildID"]);
            JsonData r = Obj();
            r["UID"] = (string)user["UID"];
            r["guildID"] = (string)g["guildID"];
            r["msg"] = Str(req, "msg");
            State["guildRequests"].Add(r);
            return "ok";
        }

        /// <summary>The player's open invites, paged.</summary>
        [Call]
        string ListInviteJoinGuild(JsonData req)
        {
            string uid = (string)User(Str(req, "UID"))["UID"];
            List<JsonData> found = new List<JsonData>();
            foreach (JsonData i in State["guildInvites"]) if ((string)i["UID"] == uid && (bool)i["active"]) found.Add(i);
            return Page(req, found);
        }

        /// <summary>Accepting ("reply" true) joins the inviting guild; refusing drops that guild's invite, or all without "guildID".</summary>
        [Call]
        string ReplyInviteJoinGuild(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            string gid = req.ContainsKey("guildID") ? Str(req, "guildID") : null;
            if (!(bool)req["reply"])
            {
                Drop("guildInvites", (string)user["UID"], gid);
                return "ok";
            }
            JsonData g = gid == null ? null : Guild(gid);
            bool invited = false;
            foreach (JsonData i in State["guildInvites"]) invited |= (string)i["UID"] == (string)user["UID"] && (string)i["guildID"] == gid;
            if (g == null || !invited) return "error_NoInvite";
            if ((string)user["guildID"] != "") return "error_AlreadyInGuild";
            if (Full(g)) return "error_GuildFull";
            Join(user, g, "member");
            return "ok";
        }

        /// <summary>Sets one of the player's guild's settings ("key", "val"), if the player's guild job may.</summary>
        [Call]
        string SetGuildInfo(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            JsonData g = Guild((string)user["guildID"]);
            if (g == null) return "error_NotInGuild";
            string key = Str(req, "key");
            JsonData may = State["guildRules"]["permission"][(string)user["guildJob"]];
            bool allowed = false;
            foreach (JsonData k in may) allowed |= (string)k == key;
            if (!allowed) return "error_GuildPermission";
            g[key] = req["val"];
            return "ok";
        }
    }
}
