// Stand-in for the game's server: a guild's buildings (guildBuildings of its state) and the game's
// building table (GuildBuilding.txt of the design tables). Members donate the materials that a
// building's next level lists, up to what it still needs; when all are in, the building rises a
// level. A building that is used (click_on) gives guildRules.buildingRewards once a cooldown
// (its parameter1, in seconds) after the player's last use (buildingDate500).
using System;
using System.Globalization;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        JsonData Building(string guildID, int buildingID)
        {
            foreach (JsonData b in State["guildBuildings"])
                if ((string)b["guildID"] == guildID && (int)b["building_id"] == buildingID) return b;
            throw new Broken("error_NoBuilding");
        }

        JsonData BuildingRow(int buildingID, int lv)
        {
            foreach (JsonData r in Table("GuildBuilding.txt")) if ((int)r["building_id"] == buildingID && (int)r["lv"] == lv) return r;
            return null;
        }

        /// <summary>How much of a material the player holds ("KP" is karma), or, with add, changes it.</summary>
        static int Holding(JsonData user, string type, int id, int add = 0)
        {
            string field = type == "KP" ? "karma" : type;
            if (type != "item")
            {
                user[field] = (int)user[field] + add;
                return (int)user[field];
            }
            JsonData stack = null;
            foreach (JsonData i in user["items"]) if ((int)i["id"] == id) stack = i;
            if (stack == null)
            {
                if (add == 0) return 0;
                stack = Obj();
                stack["id"] = id;
                stack["num"] = 0;
                user["items"].Add(stack);
            }
            stack["num"] = (int)stack["num"] + add;
            return (int)stack["num"];
        }

        /// <summary>A condition of a level: guild level (1), achievement reached (2), building p1 at level p2 (3), contribution (4).</summary>
        bool Met(JsonData g, int type, int p1, int p2)
        {
            switch (type)
            {
                case 0: return true;
                case 1: return (int)g["level"] >= p2;
                case 2: foreach (JsonData a in g["achievements"]) if ((int)a["id"] == p1 && (bool)a["active"]) return true; return false;
                case 3: return (int)Building((string)g["guildID"], p1)["lv"] >= p2;
                case 4: return (int)g["contribution"] >= p2;
            }
            return false;
        }

        /// <summary>The guild's buildings, by building_id.</summary>
        [Call]
        string ListGuildBuild(JsonData req)
        {
            string gid = Str(req, "guildID");
            if (Guild(gid) == null) return "error_NoGuild";
            JsonData list = Arr();
            foreach (JsonData b in State["guildBuildings"])
                if ((string)b["guildID"] == gid)
                {
                    JsonData copy = JsonMapper.ToObject(Json(b));
                    copy.Remove("guildID");
                    list.Add(copy);
                }
            return list.ToJson();
        }

        /// <summary>
        /// Donates "resource" (type, id, amount each; none 0 is left out) toward the next level of the building
        /// "building_id": each must be a material of that level, at most what it still needs and what the player holds.
        /// </summary>
        [Call]
        string HelpGuildBuild(JsonData req)
        {
            JsonData user = Member(req);
            JsonData g = Guild((string)user["guildID"]);
            JsonData b = Building((string)g["guildID"], Int(req, "building_id"));
            JsonData next = BuildingRow((int)b["building_id"], (int)b["lv"] + 1);
            if (next == null || (int)next["available"] == 0) return "error_LevelUpMax";
            if (!Met(g, (int)next["Condition1_Type"], (int)next["Condition1_p1"], (int)next["Condition1_p2"])
                || !Met(g, (int)next["Condition2_Type"], (int)next["Condition2_p1"], (int)next["Condition2_p2"]))
                return "error_BuildingCondition";
            int given = 0;
            foreach (JsonData r in req["resource"])
            {
                string type = (string)r["type"];
                int id = (int)r["id"], amount = (int)r["amount"], need = -1;
                if (amount == 0) continue;
                for (int m = 1; m <= 3; m++)
                    if ((string)next["Material" + m + "_Type"] == type && (int)next["Material" + m] == id) need = (int)next["Material" + m + "_num"] - Donated(b, type, id);
                if (need < 0 || amount < 0) return "error_NotBuildingMaterial";
                if (amount > need) return "error_TooManyMaterial";
                if (Holding(user, type, id) < amount) return "error_NotEnoughMaterial";
                given++;
            }
            if (given == 0) return "error_NotBuildingMaterial";
            foreach (JsonData r in req["resource"])
            {
                if ((int)r["amount"] == 0) continue;
                Holding(user, (string)r["type"], (int)r["id"], -(int)r["amount"]);
                JsonData sum = null;
                foreach (JsonData d in b["resource"]) if ((string)d["type"] == (string)r["type"] && (int)d["id"] == (int)r["id"]) sum = d;
                if (sum == null)
                {
                    sum = Obj();
                    sum["type"] = (string)r["type"];
                    sum["id"] = (int)r["id"];
                    sum["num"] = 0;
                    b["resource"].Add(sum);
                }
                sum["num"] = (int)sum["num"] + (int)r["amount"];
            }
            bool done = true;
            for (int m = 1; m <= 3; m++)
                if ((string)next["Material" + m + "_Type"] != "0")
                    done &= Donated(b, (string)next["Material" + m + "_Type"], (int)next["Material" + m]) >= (int)next["Material" + m + "_num"];
            if (done)
            {
                b["lv"] = (int)next["lv"];
                b["id"] = (int)next["id"];
                b["resource"] = Arr();
            }
            return "ok";
        }

        static int Donated(JsonData building, string type, int id)
        {
            foreach (JsonData d in building["resource"]) if ((string)d["type"] == type && (int)d["id"] == id) return (int)d["num"];
            return 0;
        }

        /// <summary>When the player last used the treasury (building 500), as the client reads it.</summary>
        [Call]
        string GetBuildingDate(JsonData req)
        {
            JsonData date = Obj();
            JsonData user = User(Str(req, "UID"));
            date["buildingDate500"] = user.ContainsKey("buildingDate500") ? (string)user["buildingDate500"] : "";
            return date.ToJson();
        }

        /// <summary>Uses a building (click_on): its rewards, once its cooldown since the player's last use is over.</summary>
        [Call]
        string UseGuildBuild(JsonData req)
        {
            JsonData user = Member(req);
            JsonData b = Building((string)user["guildID"], Int(req, "building_id"));
            JsonData row = BuildingRow((int)b["building_id"], (int)b["lv"]);
            if (row == null || (int)row["click_on"] != 1) return "error_BuildingNotUsable";
            const string format = "ddd MMM dd yyyy HH:mm:ss";
            DateTime now = DateTime.UtcNow.AddHours(9), last;
            string lastText = user.ContainsKey("buildingDate500") ? ((string)user["buildingDate500"]).Replace(" GMT+0800 (CST)", "") : "";
            if (DateTime.TryParseExact(lastText, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out last)
                && last.AddSeconds((int)row["parameter1"]) > now)
                return "error_BuildingCoolDown";
            JsonData rewards = State["guildRules"]["buildingRewards"][((int)b["building_id"]).ToString()];
            foreach (JsonData r in rewards) Holding(user, (string)r["type"], (int)r["value"], (int)r["amount"]);
            user["buildingDate500"] = now.ToString(format, CultureInfo.InvariantCulture) + " GMT+0800 (CST)";
            return rewards.ToJson();
        }
    }
}
