// Stand-in for the game's server: the shops (the shop, the karma shop, the event shop's zones).
// Prices are the state's, times the sale of the events going on (news.activityData: "shopMul",
// "kpShopMul", "lotteryMul", in per mille); a purchase charges the player and gives the goods. A
// unit past its last limit break goes to the gift inbox.
using System;
using System.Collections;
using System.Globalization;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        const int MaxUnitLimit = 6, MaxStack = 99999;
        /// <summary>The kinds of goods, numbered as the client's ShopItemType and ObjectType.</summary>
        static readonly string[] Kinds = { "unit", "skill", "item", "weapon", "", "gold", "gem" };
        static readonly string[] Currencies = { "gold", "gem", "karma", "respectPoint" };

        [Call] string GetShopContent(JsonData req) { return State["shop"].ToJson(); }
        [Call] string GetKPShopContent(JsonData req) { return State["kpShop"].ToJson(); }

        /// <summary>The event shop's zones, without their goods; the banners are served from files/banner/.</summary>
        [Call]
        string GetActivityShopList(JsonData req)
        {
            JsonData zones = Arr();
            foreach (JsonData z in State["activityShop"])
            {
                JsonData zone = Obj();
                foreach (string key in new[] { "id", "name", "beginTime", "endTime" }) zone[key] = z[key];
                zone["url"] = Url + "files/banner/" + (string)z["url"];
                zones.Add(zone);
            }
            return zones.ToJson();
        }

        /// <summary>A zone's goods, each with what the player may still buy of it (limit; -1 no limit).</summary>
        [Call]
        string GetActivityShopContent(JsonData req)
        {
            JsonData user = User(Str(req, "UID")), goods = Arr();
            foreach (JsonData g in Zone(Int(req, "activityID"))["goods"])
            {
                JsonData item = JsonMapper.ToObject(g.ToJson());
                item["limit"] = Left(user, g);
                goods.Add(item);
            }
            return goods.ToJson();
        }

        /// <summary>
        /// Buys itemCount of the shop's goods (the karma shop's with buyKPItem): charges the price and
        /// gives them. Too little of the currency is "error_NotEnough_" and the currency; more than
        /// the caps allow (a unit's last limit break, the weapon slots, 99999 of a thing) is
        /// "error_BuyingTooMuch". The reply: the player's data.
        /// </summary>
        [Call]
        string BuyStuff(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            bool karma = req.ContainsKey("buyKPItem");
            int type = Int(req, "itemType"), id = Int(req, "itemID"), count = Int(req, "itemCount");
            JsonData entry = null;
            foreach (JsonData s in State[karma ? "kpShop" : "shop"]) if (Int(s, "type") == type && Int(s, "id") == id) entry = s;
            if (entry == null || count < 1) throw new Refused("error_NoSuchGoods");
            int price = Sale(karma ? "kpShopMul" : "shopMul", Int(entry, "price"), -1) * count;
            string currency = Int(entry, "priceType") == 0 ? "item" : Int(entry, "priceType") == 1 ? "skill" : Currencies[Int(entry, "currency")];
            string refusal = Pay(user, currency, Int(entry, "priceID"), price, Kinds[type], id, count);
            if (refusal != null) return refusal;
            Give(user, Kinds[type], id, count);
            return user.ToJson();
        }

        /// <summary>
        /// Buys amount of an event shop zone's goods, while the zone is open and as many as the
        /// player may still buy ("error_OutOfTime", "error_BuyingTooMuch"); charges and gives as
        /// BuyStuff. The reply: the number left to buy.
        /// </summary>
        [Call]
        string BuyActivityItem(JsonData req)
        {
            JsonData user = User(Str(req, "UID")), zone = Zone(Int(req, "activityID")), goods = null;
            int shopID = Int(req, "shopID"), amount = Int(req, "amount");
            DateTime now = DateTime.UtcNow.AddHours(9);
            if (!Within(now, (string)zone["beginTime"], (string)zone["endTime"])) return "error_OutOfTime";
            foreach (JsonData g in zone["goods"]) if (Int(g, "shopID") == shopID) goods = g;
            if (goods == null || amount < 1) throw new Refused("error_NoSuchGoods");
            int left = Left(user, goods);
            if (left != -1 && amount > left) return "error_BuyingTooMuch";
            string kind = Int(goods, "shopType") < Kinds.Length ? Kinds[Int(goods, "shopType")] : "";
            if (kind == "") throw new Refused("error_NoSuchGoods");
            string refusal = Pay(user, (string)goods["currency"], Int(goods, "currencyID"), Int(goods, "price") * amount, kind, Int(goods, "id"), Int(goods, "num") * amount);
            if (refusal != null) return refusal;
            Give(user, kind, Int(goods, "id"), Int(goods, "num") * amount);
            JsonData bought = Field(user, "activityBuys", Obj());
            string key = shopID.ToString();
            bought[key] = (bought.ContainsKey(key) ? Int(bought, key) : 0) + amount;
            return Left(user, goods).ToString();
        }

        JsonData Zone(int id)
        {
            foreach (JsonData z in State["activityShop"]) if (Int(z, "id") == id) return z;
            throw new Refused("error_NoSuchZone");
        }

        /// <summary>What the player may still buy of a zone's goods: its limit less what was bought (-1: no limit).</summary>
        static int Left(JsonData user, JsonData goods)
        {
            int limit = Int(goods, "limit");
            if (limit == -1) return -1;
            string key = Int(goods, "shopID").ToString();
            JsonData bought = user.ContainsKey("activityBuys") ? user["activityBuys"] : null;
            return Math.Max(0, limit - (bought != null && bought.ContainsKey(key) ? Int(bought, key) : 0));
        }

        static bool Within(DateTime now, string begin, string end)
        {
            return (string.IsNullOrEmpty(begin) || now >= DateTime.Parse(begin, CultureInfo.InvariantCulture))
                && (string.IsNullOrEmpty(end) || now < DateTime.Parse(end, CultureInfo.InvariantCulture));
        }

        /// <summary>A price under the sale of that type going on (for a lottery, one that names it), at least 1.</summary>
        int Sale(string type, int price, int lottery)
        {
            foreach (JsonData a in State["news"]["activityData"])
                if ((string)a["type"] == type && (lottery < 0 || Contains(a["lottery"], lottery)))
                    price = price * Int(a, "value") / 1000;
            return Math.Max(1, price);
        }

        /// <summary>Checks the caps for count of a kind and charges price; a refusal's text, or null when paid.</summary>
        string Pay(JsonData user, string currency, int currencyID, int price, string kind, int id, int count)
        {
            if (kind == "unit" && count + (Unit(user, id) != null ? Int(Unit(user, id), "limit") : -1) > MaxUnitLimit) return "error_BuyingTooMuch";
            if (kind == "weapon" && user["weapons"].Count + count > Const(1) + Int(user, "weaponSlotsLimit")) return "error_BuyingTooMuch";
            if ((kind == "item" || kind == "skill") && Held(user, kind, id) + count > MaxStack) return "error_BuyingTooMuch";
            if (Held(user, currency, currencyID) < price) return "error_NotEnough_" + currency;
            Take(user, currency, currencyID, price, Obj());
            return null;
        }

        /// <summary>
        /// Gives the player amount of a thing: a currency, a stack of items or skills, a weapon each
        /// (the new uuids returned), or a unit (a unit held already breaks its limit once more; past
        /// the last it goes to the gift inbox).
        /// </summary>
        JsonData Give(JsonData user, string kind, int id, int amount)
        {
            JsonData made = Arr();
            if (kind == "gold" || kind == "gem" || kind == "karma")
            {
                user[kind] = Int(user, kind) + amount;
                if (kind == "gem") user["igem"] = Int(user, "igem") + amount;
            }
            else if (kind == "item" || kind == "skill")
            {
                JsonData stack = null;
                foreach (JsonData s in user[kind + "s"]) if (Int(s, "id") == id) stack = s;
                if (stack == null) { stack = Obj(); stack["id"] = id; stack["num"] = 0; user[kind + "s"].Add(stack); }
                stack["num"] = Int(stack, "num") + amount;
            }
            else if (kind == "weapon")
                for (int i = 0; i < amount; i++)
                {
                    JsonData w = JsonMapper.ToObject("{\"lv\":1,\"exp\":0,\"locked\":false,\"skill\":-1,\"reform\":[],\"enchant\":[]}");
                    State["serial"] = (State.ContainsKey("serial") ? Int(State, "serial") : 100) + 1;
                    w["uuid"] = "W" + Int(State, "serial");
                    w["id"] = id;
                    user["weapons"].Add(w);
                    made.Add(w["uuid"]);
                }
            else if (kind == "unit")
                for (int i = 0; i < amount; i++)
                {
                    JsonData unit = Unit(user, id);
                    if (unit == null)
                    {
                        unit = JsonMapper.ToObject("{\"exp\":0,\"limit\":0,\"skill1\":-1,\"skill2\":-1,\"skill3\":-1}");
                        unit["id"] = id;
                        user["units"].Add(unit);
                        bool met = false;
                        foreach (JsonData u in user["unitsLibrary"]) met |= Int(u, "id") == id;
                        if (!met) { JsonData entry = Obj(); entry["id"] = id; user["unitsLibrary"].Add(entry); }
                    }
                    else if (Int(unit, "limit") < MaxUnitLimit) unit["limit"] = Int(unit, "limit") + 1;
                    else AddGift(user, "unit", id, 1, "Past its last limit break, it came here.");
                }
            return made;
        }

        /// <summary>The player's field of that name, made with the given value when missing.</summary>
        static JsonData Field(JsonData user, string key, JsonData empty)
        {
            if (!user.ContainsKey(key)) user[key] = empty;
            return user[key];
        }
    }
}
