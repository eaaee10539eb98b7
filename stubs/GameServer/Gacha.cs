// Stand-in for the game's server: the gem shop's products (the store's payment is the billing
// stand-in's) and the gacha: its offers and the draws, which charge the player and pick from the
// offer's pool by weight.
using System;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The gem shop's products by id: what each gives, the first purchase's bonus, its sale's end.</summary>
        [Call] string GetPurchaseData(JsonData req) { return State["purchaseData"].ToJson(); }

        /// <summary>How often the player bought each product.</summary>
        [Call] string GetBuyCounts(JsonData req) { return Field(User(Str(req, "UID")), "gemBuyCounts", Obj()).ToJson(); }

        /// <summary>Whether the player may buy the product: an unknown one, or one bought as often as its limit allows, is refused.</summary>
        [Call]
        string PrePurchaseCheck(JsonData req)
        {
            string id = Str(req, "productId");
            JsonData products = State["purchaseData"], counts = Field(User(""), "gemBuyCounts", Obj());
            if (!products.ContainsKey(id)) throw new Refused("error_NoSuchProduct");
            if (products[id].ContainsKey("limit") && counts.ContainsKey(id) && Int(counts, id) >= Int(products[id], "limit")) throw new Refused("error_PurchaseLimit");
            return "ok";
        }

        /// <summary>The offers (their pools left out), each with the player's draws of today.</summary>
        [Call]
        string GetLotteryList(JsonData req)
        {
            JsonData user = User(Str(req, "UID")), list = Arr();
            foreach (JsonData l in State["lotteries"])
            {
                JsonData offer = JsonMapper.ToObject(l.ToJson());
                ((System.Collections.IDictionary)offer).Remove("pool");
                offer["dailyCount"] = Drawn(user, Int(l, "lotteryID"));
                list.Add(offer);
            }
            return list.ToJson();
        }

        /// <summary>
        /// Draws once, or comboAmount times with isTen (an offer of -10 sells ten only): charges the
        /// price (less its "lotteryMul" sale) a draw, in gold, gems (paid ones for onlyPayment) or
        /// the item of "Item_" and its id, and gives what it drew. Past the daily limit is
        /// "error_LotteryDailyMax"; too little is "error_NotEnough_" and the currency. The reply:
        /// what was drawn (id, type, amount, and a weapon's uuid).
        /// </summary>
        [Call]
        string UseLottery(JsonData req)
        {
            JsonData user = User(Str(req, "UID")), offer = null;
            foreach (JsonData l in State["lotteries"]) if (Int(l, "lotteryID") == Int(req, "lotteryID")) offer = l;
            if (offer == null) throw new Refused("error_NoSuchLottery");
            bool ten = (bool)req["isTen"];
            int combo = Int(offer, "comboAmount"), id = Int(offer, "lotteryID");
            if ((combo == -10 && !ten) || (ten && combo != 10 && combo != -10)) throw new Refused("error_NoSuchLottery");
            int times = ten ? Math.Abs(combo) : 1;
            if (Int(offer, "dailyMax") > 0 && Drawn(user, id) + 1 > Int(offer, "dailyMax")) return "error_LotteryDailyMax";
            string coin = (string)offer["coinType"];
            string currency = coin.StartsWith("Item_") ? "item" : (bool)offer["onlyPayment"] ? "agem" : coin;
            int itemID = currency == "item" ? int.Parse(coin.Substring(5)) : 0;
            int price = Sale("lotteryMul", Int(offer, "coinNum"), id) * times;
            if (Held(user, currency, itemID) < price) return "error_NotEnough_" + (currency == "agem" ? "gem" : currency);
            Take(user, currency, itemID, price, Obj());
            if (currency == "agem") Take(user, "gem", 0, price, Obj());
            JsonData days = Field(user, "lotteryCounts", Obj()), today = Field(days, Today(), Obj());
            today[id.ToString()] = Drawn(user, id) + 1;
            JsonData drawn = Arr();
            for (int i = 0; i < times; i++)
            {
                JsonData pick = Pick(offer["pool"]), got = Obj();
                int type = Int(pick, "type"), amount = Int(pick, "amount");
                got["id"] = pick["id"];
                got["type"] = type;
                got["amount"] = amount;
                JsonData made = Give(user, Kinds[type], Int(pick, "id"), amount);
                got["otherResult"] = made.Count > 0 ? made[0] : "";
                drawn.Add(got);
            }
            return drawn.ToJson();
        }

        /// <summary>One of the pool by its weight, rolled with the server's dice.</summary>
        JsonData Pick(JsonData pool)
        {
            int total = 0;
            foreach (JsonData p in pool) total += Int(p, "weight");
            int roll = dice.Next(total);
            foreach (JsonData p in pool)
                if ((roll -= Int(p, "weight")) < 0) return p;
            return pool[0];
        }

        static string Today() { return DateTime.UtcNow.AddHours(9).ToString("yyyy-MM-dd"); }

        /// <summary>The player's draws of the offer today.</summary>
        static int Drawn(JsonData user, int lotteryID)
        {
            string key = lotteryID.ToString();
            if (!user.ContainsKey("lotteryCounts") || !user["lotteryCounts"].ContainsKey(Today())) return 0;
            JsonData today = user["lotteryCounts"][Today()];
            return today.ContainsKey(key) ? Int(today, key) : 0;
        }
    }
}
