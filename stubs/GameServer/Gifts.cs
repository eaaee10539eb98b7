// Stand-in for the game's server: the player's gift inbox. Receiving a gift gives it to the player
// and takes it out of the inbox.
using System.Collections;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The player's gifts: id, what it holds (type, value, amount), message, sender.</summary>
        [Call] string GetGiftList(JsonData req) { return Field(User(Str(req, "UID")), "gifts", Arr()).ToJson(); }

        /// <summary>Gives the player the gift and takes it out of the inbox; an unknown gift is "error_NoSuchGift".</summary>
        [Call]
        string ReceiveGift(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            foreach (JsonData g in Field(user, "gifts", Arr()))
                if ((string)g["giftID"] == Str(req, "giftID"))
                {
                    ((IList)user["gifts"]).Remove(g);
                    Give(user, (string)g["gift"]["type"], Int(g["gift"], "value"), Int(g["gift"], "amount"));
                    return g.ToJson();
                }
            return "error_NoSuchGift";
        }

        /// <summary>Puts a gift for the player in the inbox.</summary>
        void AddGift(JsonData user, string type, int value, int amount, string message)
        {
            JsonData gift = Obj(), content = Obj();
            content["type"] = type;
            content["value"] = value;
            content["amount"] = amount;
            State["serial"] = (State.ContainsKey("serial") ? Int(State, "serial") : 100) + 1;
            gift["giftID"] = "G" + Int(State, "serial");
            gift["gift"] = content;
            gift["message"] = message;
            gift["from"] = "";
            Field(user, "gifts", Arr()).Add(gift);
        }
    }
}
