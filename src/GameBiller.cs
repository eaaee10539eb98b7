/*
 * Keeps a static catalog of purchasable products keyed by product id and runs in-app purchases as
 * coroutines. Refresh builds the catalog from server purchase data, adding prices from the
 * client's store inventory. Both purchase coroutines drive Biller.Purchase, reload user data on
 * success and show a result message. PurchaseForUIPage also sends a revenue event to Adjust, and
 * picks first-buy or repeat tags from GemBuyCounts, which GetBuyCount fills. The catalog stays
 * null until Refresh finishes, so GetData depends on Refresh having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using LitJson;
using com.adjust.sdk;

public class GameBiller : MonoBehaviour {
    /// <summary>
    /// Holds only server products that also have a matching entry in ClientData.billInventories.
    /// </summary>
    static Dictionary<string, GameBillerRecord> data;
    static Biller biller;
	public static BuyGemsPanel parent;
	public static Dictionary<string, int> GemBuyCounts;

    int errorCount;

	// Use this for initialization
	void Start () {
        // The component is added to this GameObject and kept in the static field.
        biller = gameObject.AddComponent<Biller>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public static Dictionary<string, GameBillerRecord> GetData()
    {
        return data;
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing, but data must already be set by Refresh.
    /// </summary>
    public static GameBillerRecord GetData(string productId)
    {
        if (!data.ContainsKey(productId)) return null;
        return data[productId];
    }

    public static IEnumerator Purchase(string productId)
    {
		LobbyMode.instance.LoadingPanel.Show();

		Debug.Log("purchase " + productId);
        
        Biller.PurchaseResult result = new Biller.PurchaseResult();

        // The nested coroutine is stepped by hand so this coroutine passes on each value it
        // yields. Biller.Purchase fills in result.
        IEnumerator e = Biller.Purchase(productId, result);
        while (e.MoveNext())
            yield return e.Current;

        if (result.isSuccess)
        {
            Debug.Log("success: ");
            
            e = LobbyMode.instance.UpdateUserData();
            while (e.MoveNext())
                yield return e.Current;

            // The text uses the first item of the product's record: its type as a caption key, and
            // its amount.
            LobbyMode.instance.MessageBox.Show(Caption.Get("BuySuccess"), Caption.Get("ProgressRewardDesc3") + Caption.Get(GetData(productId).items[0].type) + " " + GetData(productId).items[0].amount+ "顆" ,null, false);
        }else{
            Debug.Log("error: " + result.msg);
            // A cancel is recognised only by this exact message text. Every other failure gets the
            // generic text.
            if (result.msg.Equals("state CANCEL"))
                LobbyMode.instance.MessageBox.Show(Caption.Get("BuyFail"), Caption.Get("CancelPay"), null, false);
            else
                LobbyMode.instance.MessageBox.Show(Caption.Get("BuyFail"), "some error", null, false);
        }

		LobbyMode.instance.LoadingPanel.Close();
	}

	static PurchasableItem GetBillItem(string productId)
	{
		return Unibiller.GetPurchasableItemById(productId);
	}

	/// <summary>
	/// Sends the product id to the server check and stores in p.ok whether the call succeeded. The
	/// caller reads p once this coroutine ends.
	/// </summary>
	public static IEnumerator PrePurchase(PrePurchaseCheck p, string pID)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("productId", pID);

		ServerResponseObject response = new ServerResponseObject();

		IEnumerator e = ServerUtil.RESTCall("PrePurchaseCheck", param, response);
		while (e.MoveNext())
			yield return e.Current;
		p.ok = !response.IsFailed;

		yield break;
	}




	public static IEnumerator Refresh()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();

        ServerResponseObject response = new ServerResponseObject();
        
        IEnumerator e = ServerUtil.RESTCall("GetPurchaseData", param, response);
        while (e.MoveNext())
            yield return e.Current;

       
        // On failure the catalog is left as it was, which is null if no earlier Refresh succeeded.
        if (response.IsFailed)
        {
            Debug.Log("response.IsFailed"+response.Result);
            yield break;
        }

        Dictionary<string, GameBillerRecord> dataFromServer = JsonMapper.ToObject<Dictionary<string, GameBillerRecord>>(response.Result);

        Debug.Log(response.Result);
        e = ClientData.UpdatingBillInventories();
        // Waits frame by frame until the inventory update coroutine ends, yielding null instead of
        // that coroutine's values.
        while (e.MoveNext())
            yield return null;
        // The catalog is replaced only after the inventory update, so the price lookup below sees
        // the updated inventory.
        data = new Dictionary<string, GameBillerRecord>();
        foreach (KeyValuePair<string, GameBillerRecord> k in dataFromServer)
        {
            // Server ids with no inventory entry are dropped. For example, if the server sends A
            // and B but the inventory holds only A, data ends up with A alone.
            ClientData.BillInventoryObject item = ClientData.billInventories.Find(o => o.id == k.Key);
            if (item == null) { Debug.LogWarning("cant find productid: " + k.Key); continue; }
            
            k.Value.moneyStr = Caption.Get("currency_type") + item.price.ToString();
            k.Value.money = item.price;

            data.Add(k.Key, k.Value);
        }
    }

    public static IEnumerator PurchaseForUIPage(string productId)
    {
        Debug.Log("purchase " + productId);

        Biller.PurchaseResult result = new Biller.PurchaseResult();

        IEnumerator e = Biller.Purchase(productId, result);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (result.isSuccess)
        {
            Debug.Log("success: ");
            e = BaseLobbyMode.instance.UpdateUserData(false);
            while (e.MoveNext())
                yield return e.Current;

            // Any id containing "gem" gets the gems message. Every other id gets the service-day
            // message.
            if (productId.Contains("gem"))
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("GetGems"),null);
            }
            else
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("GetServiceDay"), null);
            }

            ClientData.BillInventoryObject item = ClientData.billInventories.Find(o => o.id == productId);
            //track purchase success with Adjust
            string eventTokenName = string.Empty;
            string eventName = string.Empty;
            if (productId.Contains("service"))
            {
                eventName = Caption.Get("BuyServiceAdjustTag");
            }
            else
            {
                // The last dot-separated part of the id fills the tag format. For example,
                // "a.b.gem100" gives "gem100".
                string[] splitStrs = productId.Split('.');
                string productkey = splitStrs[splitStrs.Length - 1];
                // An id missing from GemBuyCounts counts as a first purchase.
                if (!GemBuyCounts.ContainsKey(productId))
                {
                    eventTokenName = string.Format(Caption.Get("FirstBuyGemAdjustTag"), productkey);
                }
                else
                {
                    eventTokenName = string.Format(Caption.Get("BuyGemAdjustTag"), productkey);
                }
                // The formatted tag is itself a caption key, and its caption is the event token.
                // An empty result skips tracking.
                eventName = Caption.Get(eventTokenName);    
            }
            if (!string.IsNullOrEmpty(eventName))
            {
                AdjustEvent adjustEvent = new AdjustEvent(eventName);
                // Revenue is the inventory price found above, reported in JPY.
                adjustEvent.setRevenue(item.price, "JPY");
                Adjust.trackEvent(adjustEvent);
            }
            
        }
        else
        {
            Debug.Log("iap_error: " + result.msg);
            // The failure message is tried as a caption key. If it gives null or empty text, the
            // contact-us caption is shown instead.
            string caption = Caption.Get(result.msg);
            if (string.IsNullOrEmpty(caption))
            {
                caption = Caption.Get("error_iap_contact_us");
            }
            BaseLobbyMode.instance.OpenMsg(Caption.Get("TradeFail"), caption, null);
        }
    }

    /// <summary>
    /// Requests purchase counts for the current user's UID. On failure GemBuyCounts keeps its
    /// previous value.
    /// </summary>
    public static IEnumerator GetBuyCount()
    {
	    Dictionary<string, object> param = new Dictionary<string, object>();
	    ServerResponseObject response = new ServerResponseObject();
	    param.Add("UID", ClientData.instance.UserData.UID);
	    IEnumerator e = ServerUtil.RESTCall("GetBuyCounts", param, response);
	    while (e.MoveNext())
		    yield return e.Current;

	    if (response.IsFailed)
	    {
		    Debug.Log("response.IsFailed"+response.Result);
		    yield break;
	    }

	    GemBuyCounts = JsonMapper.ToObject<Dictionary<string, int>>(response.Result);
	    yield break;
    }
}
