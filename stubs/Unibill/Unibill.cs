// Stand-in for the Unibill billing plug-in and its store: the products and their prices are the
// game's billing inventory (Resources/unibillInventory.json: id and price in the local currency).
// A purchase is never paid: Biller answers unpaid, unless a test itself sets Biller.Paid.
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityStandIn;

public class PurchasableItem
{
    public string Id { get; set; }
    public decimal priceInLocalCurrency { get; set; }
}

public static class Unibiller
{
    static PurchasableItem[] items;

    /// <summary>The inventory's products.</summary>
    public static PurchasableItem[] AllPurchasableItems
    {
        get
        {
            if (items == null)
            {
                TextAsset inventory = Resources.Load<TextAsset>("unibillInventory");
                List<PurchasableItem> list = new List<PurchasableItem>();
                if (inventory != null)
                    foreach (JsonData p in JsonMapper.ToObject(inventory.text))
                        list.Add(new PurchasableItem { Id = (string)p["id"], priceInLocalCurrency = decimal.Parse(p["price"].ToString()) });
                items = list.ToArray();
            }
            return items;
        }
    }

    public static PurchasableItem GetPurchasableItemById(string id)
    {
        foreach (PurchasableItem p in AllPurchasableItems) if (p.Id == id) return p;
        return null;
    }
}

/// <summary>The game's billing component over the store: a purchase asks the store, which answers unpaid.</summary>
public class Biller : MonoBehaviour
{
    /// <summary>Set only by a test (not public, so neither the game nor the start's `set` reaches it): the store then reports purchases as paid.</summary>
    internal static bool Paid;

    public class PurchaseResult
    {
        public bool isSuccess;
        public string msg = "";
    }

    public static IEnumerator Purchase(string productId, PurchaseResult result)
    {
        yield return null;
        bool known = Unibiller.GetPurchasableItemById(productId) != null;
        result.isSuccess = known && Paid;
        result.msg = !known ? "state UNKNOWN_ITEM" : Paid ? "" : "state UNPAID";
        Player.Log.WriteLine("[Billing] purchase " + productId + ": " + (result.isSuccess ? "paid" : result.msg));
    }
}
