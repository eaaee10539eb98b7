// Stand-in for the game's server: the calls of start-up, the login and the lobby's news.
using System;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The client's version rules and where its files are: this server's files/ folder.</summary>
        [Call]
        string GetClientInfo(JsonData req)
        {
            JsonData info = State["clientInfo"];
            info["fileurl"] = Url + "files/";
            return info.ToJson();
        }

        /// <summary>
        /// The player's data; "none" (no login on the device yet) gives the player's own account.
        /// Its AP is brought up to date now: lastAPUpdate, in seconds since 1970 (UTC), which others
        /// see as the player's last visit. Written afresh: JsonData.ToJson() keeps its first text,
        /// which a change deeper down (a weapon's level) does not clear.
        /// </summary>
        [Call]
        string GetUserData(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            user["lastAPUpdate"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Json(user);
        }

        /// <summary>The lobby's news: banners (their images served from files/banner/), ticker texts, web addresses.</summary>
        [Call]
        string GetActivityList(JsonData req)
        {
            JsonData news = JsonMapper.ToObject(State["news"].ToJson());
            foreach (JsonData a in news["activityInfos"]) a["bannerURL"] = Url + "files/banner/" + (string)a["bannerURL"];
            return news.ToJson();
        }
    }
}
