// Stand-in for the game's server: using an item. The item's effect comes from the game's design
// table (Resources/StaticData/ItemEffect.txt of the output); effect type 1 gives AP, type 2 breaks
// the limit of the unit named (Units.cs).
using System.Globalization;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>
        /// Spends num of the item on its effect; too few is "error_NotEnoughItem", an item without
        /// an effect here "error_CantUseItem". Returns the new AP and item count.
        /// </summary>
        [Call]
        string UseItem(JsonData req)
        {
            JsonData user = User("");
            int id = Int(req, "itemID"), num = Int(req, "num");
            JsonData effect = Row(Table("ItemEffect.txt"), "itemID", id);
            if (num < 1 || Held(user, "item", id) < num) return "error_NotEnoughItem";
            if (effect != null && Contains(effect["effectType"], LimitEffect)) return UseOnUnit(user, req, id, num, effect);
            if (effect == null || !Contains(effect["effectType"], 1)) return "error_CantUseItem";
            JsonData result = Obj();
            Take(user, "item", id, num, result);
            user["AP"] = (double.Parse((string)user["AP"], CultureInfo.InvariantCulture) + num * (int)effect["basicValue"]).ToString(CultureInfo.InvariantCulture);
            result["AP"] = user["AP"];
            return result.ToJson();
        }
    }
}
