// Stand-in for the game's server: the calls of start-up and the player's account.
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
    }
}
