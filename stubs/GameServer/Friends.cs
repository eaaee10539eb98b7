// Stand-in for the game's server: the friend requests sent to the player and the answers to them,
// from the users (their "friends" and "friendCap") and friendRequests ("owner" asks "target", with
// a "message") of its state.
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The requests sent to the player: each one's "owner" and "message".</summary>
        [Call]
        string ListFriendRequests(JsonData req)
        {
            string uid = (string)User("")["UID"];
            JsonData list = Arr();
            foreach (JsonData r in State["friendRequests"])
                if ((string)r["target"] == uid) list.Add(r);
            return Json(list);
        }

        /// <summary>
        /// Answers the request of "owner": accepted ("reply" true) the two become friends, if each has
        /// room under a friendCap ("error_FriendFull"); either way the request goes.
        /// </summary>
        [Call]
        string ReplyFriendRequest(JsonData req)
        {
            JsonData user = User(""), owner = User(Str(req, "owner")), request = null;
            foreach (JsonData r in State["friendRequests"])
                if ((string)r["owner"] == (string)owner["UID"] && (string)r["target"] == (string)user["UID"]) request = r;
            if (request == null) return "error_NoFriendRequest";
            if ((bool)req["reply"])
            {
                foreach (JsonData u in new[] { user, owner })
                {
                    if (!u.ContainsKey("friends")) u["friends"] = Arr();
                    if (u.ContainsKey("friendCap") && u["friends"].Count >= (int)u["friendCap"]) return "error_FriendFull";
                }
                user["friends"].Add((string)owner["UID"]);
                owner["friends"].Add((string)user["UID"]);
            }
            ((System.Collections.IList)State["friendRequests"]).Remove(request);
            return "ok";
        }
    }
}
