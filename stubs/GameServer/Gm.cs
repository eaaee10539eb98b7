// Stand-in for the game's server: the developers' console commands it carries out ("GmCommand",
// the console's words as args). weaponexp (uuid, unit id, exp) gives a weapon experience, levelling
// it up as the weapon level table (WeaponLvUp.json, the column of the weapon's growup_type) says.
// The reply names the command and holds what it changed as JSON.
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        [Call]
        string GmCommand(JsonData req)
        {
            JsonData args = req["args"], user = User(Str(req, "UID")), holder, reply = Obj();
            string cmd = (string)args[0];
            if (cmd != "weaponexp") throw new Refused("unknown command: " + cmd);
            JsonData weapon = Weapon(user, (string)args[1], out holder);
            if (!int.TryParse((string)args[3], out int exp)) throw new Refused("exp need int");
            string grow = (string)Row(Table("Weapon_C.json"), "id", (int)weapon["id"])["growup_type"];
            weapon["exp"] = (int)weapon["exp"] + exp;
            for (JsonData row = Row(Table("WeaponLvUp.json"), "lv", (int)weapon["lv"]);
                 row != null && (int)row[grow] > 0 && (int)weapon["exp"] >= (int)row[grow];
                 row = Row(Table("WeaponLvUp.json"), "lv", (int)weapon["lv"]))
            {
                weapon["exp"] = (int)weapon["exp"] - (int)row[grow];
                weapon["lv"] = (int)weapon["lv"] + 1;
            }
            reply["cmd"] = cmd;
            reply["json"] = weapon.ToJson();
            return reply.ToJson();
        }
    }
}
