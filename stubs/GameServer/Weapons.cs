// Stand-in for the game's server: the weapon calls (equip, select, lock, sell, enchant and its
// answer, reform, reset, slots). They read the game's design tables (Resources/StaticData of the
// output: Weapon_C.json, WeaponCost.json, Const.json, Unit.txt), charge the cost and change the
// weapon they name. A refusal is a failed call whose text is a weapon error code ("-11").
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        const int CostNotEnough = -11, UnitCantEquip = -12, NoWeapon = -5;
        /// <summary>Bought weapon slots one expansion adds.</summary>
        const int SlotsPerExpansion = 5;
        readonly Dictionary<string, JsonData> tables = new Dictionary<string, JsonData>();
        /// <summary>Rolls the enchants.</summary>
        readonly Random dice = new Random(7);

        JsonData Table(string file)
        {
            if (!tables.ContainsKey(file))
                tables[file] = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "StaticData", file)));
            return tables[file];
        }

        static JsonData Row(JsonData table, string key, int id)
        {
            foreach (JsonData r in table) if ((int)r[key] == id) return r;
            return null;
        }

        int Const(int id) { JsonData r = Row(Table("Const.json"), "id", id); return r == null ? -1 : (int)r["value"]; }

        static Refused Code(int code) { return new Refused(code.ToString()); }

        /// <summary>The weapon of that uuid in the bag or on any unit, and the list that holds it.</summary>
        static JsonData Weapon(JsonData user, string uuid, out JsonData holder)
        {
            foreach (JsonData w in user["weapons"]) if ((string)w["uuid"] == uuid) { holder = user["weapons"]; return w; }
            foreach (string unit in user["equipments"].Keys)
                foreach (JsonData w in user["equipments"][unit]) if ((string)w["uuid"] == uuid) { holder = user["equipments"][unit]; return w; }
            throw Code(NoWeapon);
        }

        static JsonData Unit(JsonData user, int id)
        {
            foreach (JsonData u in user["units"]) if ((int)u["id"] == id) return u;
            return null;
        }

        /// <summary>How much the player holds: "gold", "gem", "karma", or an "item"/"skill" stack.</summary>
        static int Held(JsonData user, string type, int id)
        {
            if (type != "item" && type != "skill") return user.ContainsKey(type) ? (int)user[type] : 0;
            foreach (JsonData s in user[type + "s"]) if ((int)s["id"] == id) return (int)s["num"];
            return 0;
        }

        /// <summary>Takes n away and notes the new total in cost, as the client reads it back.</summary>
        static void Take(JsonData user, string type, int id, int n, JsonData cost)
        {
            if (n == 0) return;
            if (type != "item" && type != "skill") { user[type] = (int)user[type] - n; cost[type] = user[type]; return; }
            foreach (JsonData s in user[type + "s"])
                if ((int)s["id"] == id)
                {
                    s["num"] = (int)s["num"] - n;
                    if (!cost.ContainsKey(type)) cost[type] = Arr();
                    JsonData c = Obj(); c["id"] = id; c["num"] = s["num"]; cost[type].Add(c);
                }
        }

        /// <summary>
        /// Charges the weapon cost row: its items and currencies, or, when they fall short, what is
        /// held of them and gems for each row's missing share (ceil(gem_i * missing / needed)).
        /// Returns the new totals; too little of both is CostNotEnough.
        /// </summary>
        JsonData Charge(JsonData user, int costID)
        {
            JsonData row = Row(Table("WeaponCost.json"), "id", costID);
            if (row == null) throw Code(255);
            bool enough = true;
            int gems = 0, k = 0;
            List<int[]> slots = new List<int[]>();
            for (int i = 1; i <= 3; i++)
            {
                if ((string)row["type_" + i] == "0") continue;
                int need = (int)row["num_" + i], have = Held(user, (string)row["type_" + i], (int)row["item_" + i]);
                if (have < need) enough = false;
                if (need > have) gems += (int)Math.Ceiling((int)row["gem_" + (k + 1)] * (double)(need - have) / need);
                slots.Add(new[] { i, Math.Min(need, have) });
                k++;
            }
            if (!enough && Held(user, "gem", 0) < gems) throw Code(CostNotEnough);
            JsonData cost = Obj();
            foreach (int[] s in slots) Take(user, (string)row["type_" + s[0]], (int)row["item_" + s[0]], s[1], cost);
            if (!enough) Take(user, "gem", 0, gems, cost);
            return cost;
        }

        /// <summary>Equips a weapon of the bag in a unit's slot (past the last: the next free one); a weapon there goes back to the bag.</summary>
        [Call]
        string EquipWeapon(JsonData req)
        {
            JsonData user = User(""), holder;
            string uuid = Str(req, "weaponUID");
            int unitID = Int(req, "unitID"), slot = Int(req, "slotIdx");
            JsonData weapon = Weapon(user, uuid, out holder);
            if (holder != user["weapons"]) throw Code(NoWeapon);
            JsonData unit = Unit(user, unitID), design = Row(Table("Weapon_C.json"), "id", (int)weapon["id"]);
            JsonData unitData = Row(Table("Unit.txt"), "id", unitID);
            if (unit == null || design == null || unitData == null) throw Code(UnitCantEquip);
            bool can = design["equipedUnits"].Count > 0 ? Contains(design["equipedUnits"], unitID) : Contains(unitData["weapon_type"], (int)design["type"]);
            if (!can) throw Code(UnitCantEquip);
            string key = unitID.ToString();
            if (!user["equipments"].ContainsKey(key)) user["equipments"][key] = Arr();
            JsonData slots = user["equipments"][key];
            slot = Math.Min(slot, slots.Count);
            if (slot >= Const(2)) throw Code(UnitCantEquip);
            ((IList)user["weapons"]).Remove(weapon);
            if (slot < slots.Count)
            {
                JsonData old = slots[slot];
                if (unit.ContainsKey("weapon") && (string)unit["weapon"] == (string)old["uuid"]) unit["weapon"] = uuid;
                user["weapons"].Add(old);
                slots[slot] = weapon;
            }
            else slots.Add(weapon);
            return slots.ToJson();
        }

        static bool Contains(JsonData list, int value)
        {
            foreach (JsonData v in list) if ((int)v == value) return true;
            return false;
        }

        /// <summary>The equipped weapon a unit fights with.</summary>
        [Call]
        string SelectWeapon(JsonData req)
        {
            JsonData user = User(""), holder;
            int unitID = Int(req, "unitID");
            string key = unitID.ToString();
            JsonData weapon = Weapon(user, Str(req, "weaponUID"), out holder);
            if (!user["equipments"].ContainsKey(key) || holder != user["equipments"][key]) throw Code(-13);
            Unit(user, unitID)["weapon"] = weapon["uuid"];
            return "{}";
        }

        [Call]
        string LockWeapon(JsonData req)
        {
            JsonData user = User(""), holder;
            JsonData weapon = Weapon(user, Str(req, "weaponUID"), out holder);
            if ((bool)weapon["locked"] == (bool)req["lock"]) throw Code(-101);
            weapon["locked"] = (bool)req["lock"];
            return "{}";
        }

        [Call]
        string LockWeapons(JsonData req)
        {
            JsonData user = User(""), holder;
            List<JsonData> weapons = new List<JsonData>();
            foreach (JsonData uuid in req["weaponUIDs"]) weapons.Add(Weapon(user, (string)uuid, out holder));
            foreach (JsonData w in weapons) w["locked"] = (bool)req["lock"];
            return "{}";
        }

        /// <summary>
        /// Sells the bag's weapons of the list for their design price; a locked or unknown one is
        /// kept, its code in "error" and its uuid in "wrongUID". "reward" holds [id, new total].
        /// </summary>
        [Call]
        string SellWeapon(JsonData req)
        {
            JsonData user = User(""), sold = Arr(), reward = Obj();
            int price = 0, error = 0;
            string wrong = "";
            foreach (JsonData id in req["uuidList"])
            {
                JsonData weapon = null;
                foreach (JsonData w in user["weapons"]) if ((string)w["uuid"] == (string)id) weapon = w;
                int code = weapon == null ? NoWeapon : (bool)weapon["locked"] ? -18 : 0;
                if (code != 0) { error = code; wrong = (string)id; continue; }
                JsonData design = Row(Table("Weapon_C.json"), "id", (int)weapon["id"]);
                string type = (string)design["price_type"];
                user[type] = (int)user[type] + (int)design["price"];
                price += (int)design["price"];
                JsonData total = Arr(); total.Add(0); total.Add(user[type]);
                reward[type] = total;
                ((IList)user["weapons"]).Remove(weapon);
                sold.Add(id);
            }
            JsonData result = Obj();
            result["price"] = price;
            result["deleteUID"] = sold;
            result["error"] = error;
            result["wrongUID"] = wrong;
            result["reward"] = reward;
            return result.ToJson();
        }

        /// <summary>
        /// Rolls a new enchant into a slot (past the last: the next one) that the weapon's level has
        /// opened, paying the design's replace cost. The slot's old enchant is kept until the
        /// client's answer (RevertEnchant).
        /// </summary>
        [Call]
        string EnchantWeapon(JsonData req)
        {
            JsonData user = User(""), holder;
            string uuid = Str(req, "weaponUID");
            JsonData weapon = Weapon(user, uuid, out holder);
            JsonData enchant = weapon["enchant"];
            int idx = Math.Min(Int(req, "enchantIdx"), enchant.Count);
            if (idx > 2 || (int)weapon["lv"] < Const(9 + idx)) throw Code(-4);
            JsonData design = Row(Table("Weapon_C.json"), "id", (int)weapon["id"]);
            if (design == null) throw Code(-2);
            if ((int)design["replace_cost"] <= 0) throw Code(255);
            JsonData cost = Charge(user, (int)design["replace_cost"]);
            JsonData rolled = Obj();
            rolled["type"] = (int)design["base_type_" + (dice.Next(3) + 1)];
            rolled["value"] = dice.Next(1, 5 * (int)design["rare"] + 1);
            JsonData pending = Obj();
            pending["idx"] = idx;
            pending["old"] = idx < enchant.Count ? enchant[idx] : Blank();
            if (!State.ContainsKey("pendingEnchants")) State["pendingEnchants"] = Obj();
            State["pendingEnchants"][uuid] = pending;
            if (idx < enchant.Count) enchant[idx] = rolled; else enchant.Add(rolled);
            JsonData result = Obj();
            result["idx"] = idx;
            result["enchant"] = rolled;
            result["cost"] = cost;
            return result.ToJson();
        }

        static JsonData Blank() { JsonData e = Obj(); e["type"] = 0; e["value"] = 0; return e; }

        /// <summary>
        /// The answer to the last enchant: "revert" true (the client's "change") keeps the new
        /// enchant; false puts the old one back (none: the slot is empty again) and returns it (blank
        /// for none) with its slot.
        /// </summary>
        [Call]
        string RevertEnchant(JsonData req)
        {
            JsonData user = User(""), holder;
            string uuid = Str(req, "weaponUID");
            JsonData weapon = Weapon(user, uuid, out holder);
            if (!State.ContainsKey("pendingEnchants") || !State["pendingEnchants"].ContainsKey(uuid)) throw Code(-19);
            JsonData pending = State["pendingEnchants"][uuid];
            State["pendingEnchants"].Remove(uuid);
            if ((bool)req["revert"]) return "{}";
            // A slot that had no enchant (the blank old one) is taken away again.
            if ((int)pending["old"]["type"] == 0) ((IList)weapon["enchant"]).RemoveAt((int)pending["idx"]);
            else weapon["enchant"][(int)pending["idx"]] = pending["old"];
            JsonData result = Obj();
            result["idx"] = pending["idx"];
            result["enchant"] = pending["old"];
            return result.ToJson();
        }

        /// <summary>Reforms the next slot (a later index is taken as the next) on one of the three base attributes, paying the slot's forge cost.</summary>
        [Call]
        string ReformWeapon(JsonData req)
        {
            JsonData user = User(""), holder;
            JsonData weapon = Weapon(user, Str(req, "weaponUID"), out holder);
            JsonData reform = weapon["reform"];
            int idx = Math.Min(Int(req, "reformIdx"), reform.Count), attr = Int(req, "attrIdx");
            if (attr < 0 || attr > 2) throw Code(-15);
            if (idx > 4 || idx < reform.Count || (int)weapon["lv"] < Const(4 + idx)) throw Code(-1);
            JsonData design = Row(Table("Weapon_C.json"), "id", (int)weapon["id"]);
            int costID = (int)design["forge_cost_" + (idx + 1)];
            if (costID <= 0) throw Code(255);
            JsonData cost = Charge(user, costID);
            reform.Add(attr);
            JsonData result = Obj(), pair = Arr();
            pair.Add(idx); pair.Add(attr);
            result["idx"] = pair;
            result["cost"] = cost;
            return result.ToJson();
        }

        /// <summary>Clears all reforms of a weapon for the reset cost (Const 13).</summary>
        [Call]
        string ResetReform(JsonData req)
        {
            JsonData user = User(""), holder;
            JsonData weapon = Weapon(user, Str(req, "weaponUID"), out holder);
            if (weapon["reform"].Count == 0) throw Code(-16);
            if (Const(13) <= 0) throw Code(255);
            JsonData result = Obj();
            result["cost"] = Charge(user, Const(13));
            weapon["reform"] = Arr();
            result["uid"] = weapon["uuid"];
            return result.ToJson();
        }

        /// <summary>Buys more weapon slots for the gems of Const 3; "slot" is the total bought.</summary>
        [Call]
        string ExpandSlots(JsonData req)
        {
            JsonData user = User("");
            int price = Const(3);
            if (price <= 0) throw Code(255);
            if ((int)user["gem"] < price) throw Code(CostNotEnough);
            user["gem"] = (int)user["gem"] - price;
            user["weaponSlotsLimit"] = (int)user["weaponSlotsLimit"] + SlotsPerExpansion;
            JsonData result = Obj();
            result["slot"] = user["weaponSlotsLimit"];
            result["gem"] = user["gem"];
            return result.ToJson();
        }
    }
}
