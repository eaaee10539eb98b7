// Stand-in for the game's server: the player's units: dismissing them (their karma paid back),
// locking and unlocking, the team, promotion, and the items used on a unit (limit breaks). Levels,
// karma and promotions come from the game's design tables (Resources/StaticData of the output:
// Unit.txt, LevelInfo.txt, UnitPromotion.txt). A refusal is a result starting with "error".
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The most limit breaks a unit takes (a promotion needs them all).</summary>
        const int MaxLimit = 6;
        /// <summary>The item effect that breaks a unit's limit.</summary>
        const int LimitEffect = 2;

        /// <summary>The unit's level: the highest whose experience, on the unit's curve, it has reached.</summary>
        int Level(JsonData unit)
        {
            JsonData data = Row(Table("Unit.txt"), "id", (int)unit["id"]);
            int curve = data != null ? (int)data["curveExp"] : 0, lv = 1;
            foreach (JsonData l in Table("LevelInfo.txt"))
                if ((int)l["Level"] == lv + 1 && (int)l["expType"][curve] <= (int)unit["exp"]) lv++;
            return lv;
        }

        /// <summary>The karma a unit pays back: its rarity's value at its level and, a limit break, at level 1.</summary>
        int KP(JsonData unit)
        {
            int rare = (int)Row(Table("Unit.txt"), "id", (int)unit["id"])["rare"] - 1;
            return (int)Row(Table("LevelInfo.txt"), "Level", Level(unit))["rare"][rare]
                + (int)unit["limit"] * (int)Row(Table("LevelInfo.txt"), "Level", 1)["rare"][rare];
        }

        static bool Locked(JsonData unit) { return unit.ContainsKey("locked") && (bool)unit["locked"]; }

        static bool InTeam(JsonData user, int id)
        {
            foreach (string t in user["team"].Keys) if (Contains(user["team"][t], id)) return true;
            return false;
        }

        /// <summary>
        /// Dismisses the units "unitIDArr" and pays their karma back. Each must be the player's and
        /// dismissable, else nothing goes and the result is the reason; a locked unit or one in a team
        /// is kept (nothing left to go: the reason).
        /// </summary>
        [Call]
        string DismissUnits(JsonData req)
        {
            JsonData user = User("");
            List<int> gone = new List<int>();
            string kept = "error_CantDismiss";
            foreach (JsonData id in req["unitIDArr"])
            {
                JsonData unit = Unit(user, (int)id), data = Row(Table("Unit.txt"), "id", (int)id);
                if (unit == null || data == null || !(bool)data["dismiss"]) return "error_CantDismiss";
                if (Locked(unit)) kept = "error_UnitLocked";
                else if (InTeam(user, (int)id)) kept = "error_UnitInTeam";
                else gone.Add((int)id);
            }
            if (gone.Count == 0) return kept;
            JsonData units = Arr();
            foreach (JsonData u in user["units"])
                if (gone.Contains((int)u["id"])) user["karma"] = (int)user["karma"] + KP(u);
                else units.Add(u);
            user["units"] = units;
            JsonData result = Obj();
            result["karma"] = user["karma"];
            return result.ToJson();
        }

        /// <summary>Locks ("locked" true) or unlocks the player's units "unitIDArr".</summary>
        [Call]
        string LockUnits(JsonData req)
        {
            JsonData user = User("");
            List<JsonData> units = new List<JsonData>();
            foreach (JsonData id in req["unitIDArr"])
            {
                JsonData unit = Unit(user, (int)id);
                if (unit == null) return "error_NoUnit";
                units.Add(unit);
            }
            foreach (JsonData unit in units) unit["locked"] = (bool)req["locked"];
            return "ok";
        }

        /// <summary>
        /// Sets the team "teamIdx" to "team": one to teamCap of the player's units, each once and no
        /// two of the same name.
        /// </summary>
        [Call]
        string SetTeam(JsonData req)
        {
            JsonData user = User(""), team = Arr();
            List<string> names = new List<string>();
            foreach (JsonData id in req["team"])
            {
                JsonData data = Row(Table("Unit.txt"), "id", (int)id);
                if (Unit(user, (int)id) == null || data == null) return "error_NoUnit";
                if (names.Contains((string)data["name"])) return "error_UnitNameDuplicate";
                names.Add((string)data["name"]);
                team.Add((int)id);
            }
            if (team.Count < 1) return "TeamSizeCanNotBeZero";
            if (team.Count > (int)user["teamCap"]) return "error_TeamFull";
            user["team"]["t" + Int(req, "teamIdx")] = team;
            return "ok";
        }

        /// <summary>
        /// Promotes the unit "unitId" to the unit its promotion names (level 1, no limit breaks), in its
        /// place in the teams (the knight teams too) and with its weapons too. It needs all its limit breaks, and the promotion's items (one of each
        /// listed; of the break-through stones, item 17 for the first count and items 3 to 8 for the
        /// others) and currencies, which it takes.
        /// </summary>
        [Call]
        string PromoteUnit(JsonData req)
        {
            JsonData user = User("");
            int id = Int(req, "unitId");
            JsonData unit = Unit(user, id), promotion = Row(Table("UnitPromotion.txt"), "id", id);
            if (unit == null || promotion == null) return "error_CantPromote";
            if (id >= 2000 && (int)unit["limit"] < MaxLimit) return "error_PromoteLimit";
            Dictionary<int, int> items = new Dictionary<int, int>();
            foreach (JsonData i in promotion["item"]) items[(int)i] = (items.ContainsKey((int)i) ? items[(int)i] : 0) + 1;
            for (int i = 0; i < promotion["breakThrough"].Count && i < 7; i++)
            {
                int n = (int)promotion["breakThrough"][i], item = i == 0 ? 17 : i + 2;
                if (n > 0) items[item] = (items.ContainsKey(item) ? items[item] : 0) + n;
            }
            foreach (KeyValuePair<int, int> i in items) if (Held(user, "item", i.Key) < i.Value) return "error_NotEnoughItem";
            foreach (string c in new[] { "gold", "gem", "karma" })
                if (Held(user, c, 0) < (int)promotion[c == "karma" ? "kp" : c]) return "error_NotEnough_" + c;
            JsonData cost = Obj();
            foreach (KeyValuePair<int, int> i in items) Take(user, "item", i.Key, i.Value, cost);
            foreach (string c in new[] { "gold", "gem", "karma" }) Take(user, c, 0, (int)promotion[c == "karma" ? "kp" : c], cost);
            int promoted = (int)promotion["promote"];
            unit["id"] = promoted;
            unit["exp"] = 0;
            unit["limit"] = 0;
            foreach (string teams in new[] { "team", "knightGVETeam" })
                if (user.ContainsKey(teams))
                    foreach (string t in user[teams].Keys)
                        for (int i = 0; i < user[teams][t].Count; i++) if ((int)user[teams][t][i] == id) user[teams][t][i] = promoted;
            if (user["equipments"].ContainsKey(id.ToString()))
            {
                user["equipments"][promoted.ToString()] = user["equipments"][id.ToString()];
                ((System.Collections.IDictionary)user["equipments"]).Remove(id.ToString());
            }
            return "ok";
        }

        /// <summary>Breaks the limit of the unit "unitID" by the item's value for each item used, up to MaxLimit.</summary>
        string UseOnUnit(JsonData user, JsonData req, int item, int num, JsonData effect)
        {
            JsonData unit = Unit(user, Int(req, "unitID"));
            if (unit == null) return "error_NoUnit";
            int limit = (int)unit["limit"] + num * (int)effect["basicValue"];
            if (limit > MaxLimit) return "error_LimitMax";
            JsonData result = Obj();
            Take(user, "item", item, num, result);
            unit["limit"] = limit;
            result["limit"] = limit;
            return result.ToJson();
        }
    }
}
