/*
 * Renders one store product card and counts down its sale time. Setup branches on the product ID.
 * IDs containing "gem" get a title with the gem amount, an activity bonus, a first-purchase bonus
 * and a discount figure. IDs containing "giftbox" collect item values for the gift box button and
 * load an item icon. If the record's timeLeft is non-negative, Setup also stores the current real
 * time so Update can subtract the elapsed time from the saved span every frame. The purchase and
 * gift box handlers forward to the parent page passed to Setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseGemCard : MonoBehaviour
{
	PurchaseThingsPage parent;
	
	public UILabel TitleLabel;   
	public UILabel GemBonusLabel;
	public UISprite SpecialIcon;
	public UILabel FirstGemBonusLabel;
	public UILabel PriceLabel;
	public UILabel GemDiscountLabel; 
	public UILabel SubTitleLabel;

	public UILabel TimeLeftLabel;
	public GameObject GiftBoxButton;

	public string productID;
	/// <summary>
	/// Zero means no countdown was started, and Update skips the timer while it stays zero.
	/// </summary>
	float setupTime;
	/// <summary>
	/// Remaining sale time as captured at Setup. Update subtracts the elapsed time from it rather
	/// than changing it.
	/// </summary>
	System.TimeSpan ts;

	List<int> GiftBoxIDs = new List<int>();
	int GemBonus = 0;
	int FirstGemBonus = 0;
	
	// Use this for initialization
	void Start() 
	{

	}
	
	// Update is called once per frame
	void Update() 
	{
		if (setupTime > 0 && TimeLeftLabel != null) {
			// Seconds since Setup, converted to 100-ns ticks by the multiplication, so 90 s
			// becomes 900,000,000 ticks.
			float maxTime = Time.realtimeSinceStartup - setupTime;
			System.TimeSpan fleetingTS = ts.Subtract(new System.TimeSpan((long)(maxTime * 1000 * 10000)));
			string title = Caption.Get("PurchaseTimeTitleLabel");
			// Only the largest non-zero unit is shown. For example, 2 days 5 hours shows "2" days,
			// and more than 365 days shows "Forever". An expired or sub-minute span has no
			// positive component and shows 0 minutes.
			if (fleetingTS.Days > 0) 
			{
				if (fleetingTS.Days > 365) {
					TimeLeftLabel.text = Caption.Get("Forever");
				}else {
					TimeLeftLabel.text = string.Format("{0} {1}{2}", title, fleetingTS.Days, 
													   Caption.Get("Days"));
				}
				
			}
			else if (fleetingTS.Hours > 0) 
			{
				TimeLeftLabel.text = string.Format("{0} {1}{2}", title, fleetingTS.Hours, 
												   Caption.Get("Hours"));
			}
			else if (fleetingTS.Minutes > 0) 
			{
				TimeLeftLabel.text = string.Format("{0} {1}{2}", title, fleetingTS.Minutes, 
												   Caption.Get("Minutes"));
			}
			else 
			{
				TimeLeftLabel.text = string.Format("{0} {1}{2}", title, 0, 
												   Caption.Get("Minutes"));
			}
		}
	}
	
	public void Setup(PurchaseThingsPage mParent, GameBillerRecord gbcs, string pID, float unitPrice)
	{
		parent = mParent;
		productID = pID;
		if (pID.Contains("gem")) 
		{
			if (gbcs != null && gbcs.items.Length > 0) {
				TitleLabel.text = string.Format(Caption.Get("biller_title_gem"), gbcs.items[0].amount);
			}else {
				TitleLabel.text = "N/A";
			}
			
			// Looks up the activity whose type is "gemShpAmountMul". When found, its value acts as
			// a per-mille multiplier on the gem amount.
			ClientData.ActivityDataObject actDO 
						= ClientData.instance.GetActivityDataObject( (data) => {
				if (data.type == "gemShpAmountMul") return true;
				return false;
			});
			
			float itemAmount = gbcs.items[0].amount;
			bool hasBonus = actDO != null && gbcs != null && gbcs.items.Length > 0;
			if (hasBonus) {
				// The bonus is the extra gems above the base amount. With amount 100 and value
				// 1500, this gives 100 * 1.5 - 100 = 50, shown as "+50", and itemAmount becomes
				// 150.
				GemBonus = Mathf.FloorToInt(gbcs.items[0].amount*actDO.value/1000f - gbcs.items[0].amount);
				GemBonusLabel.text = "+" + GemBonus.ToString();
				itemAmount += Mathf.FloorToInt(gbcs.items[0].amount*actDO.value/1000f - gbcs.items[0].amount);
			}
			
			// The first-purchase bonus is added only if this product has no recorded purchase and
			// the record lists a firstTime entry.
			if (FirstGemHasBonus(pID)) {
				if (gbcs.firstTime.Length != 0) {
					FirstGemBonus = Mathf.FloorToInt(gbcs.firstTime[0].amount);
					FirstGemBonusLabel.text = " +" + FirstGemBonus.ToString();
					itemAmount += FirstGemBonus;
					FirstGemBonusLabel.gameObject.SetActive(true);
				}else {
					FirstGemBonusLabel.gameObject.SetActive(false);
				}
			}else {
				FirstGemBonusLabel.gameObject.SetActive(false);
			}
			
			GemBonusLabel.gameObject.SetActive(hasBonus);
			
			var discountPercent = 100f;
			// Money per unit price, compared against the gems actually given. With money 300 and
			// unitPrice 3, the base is 100. If 125 gems are given, the caption gets 100 / 125 * 10
			// = 8. The label is hidden when the two amounts are equal.
			float newUnitPrice = gbcs.money / unitPrice;
			 
			discountPercent = newUnitPrice / itemAmount * 10f;
			 
			GemDiscountLabel.text = string.Format(Caption.Get("GemDiscountCaption"), discountPercent);
			GemDiscountLabel.gameObject.SetActive(newUnitPrice != itemAmount);
			
			GiftBoxButton.SetActive(false);
		} 
		else if (pID.Contains("giftbox"))
		{
			for (int i = 0; i < gbcs.items.Length; i++) {
				GiftBoxIDs.Add(gbcs.items[i].value);
			}
			
			GiftBoxButton.SetActive(true);
			TitleLabel.text = Caption.Get(gbcs.title);
			
			GemBonusLabel.gameObject.SetActive(false);
			GemDiscountLabel.gameObject.SetActive(false);
			FirstGemBonusLabel.gameObject.SetActive(false);
			
			string path, assetName;
			// The icon is replaced only when the external icon map resolves a path for the
			// record's icon; otherwise the sprite keeps its current atlas.
			if (ClientData.extIconsMap.GetPathAndName(IconType.Item, gbcs.icon, out path, out assetName)) {
				SpecialIcon.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
				SpecialIcon.spriteName = assetName;
			}
			
		} 
		 
		if (gbcs != null) { 
			var periodIndex = PriceLabel.text.IndexOf('.');
			if (periodIndex != -1 && 
				PriceLabel.text[periodIndex + 2] == '0') {
				
				if (PriceLabel.text[periodIndex + 1] == '0') {
					PriceLabel.text = PriceLabel.text.Substring(0, periodIndex);
				}else {
					PriceLabel.text = PriceLabel.text.Substring(0, periodIndex + 2);
				}
			}
			
			PriceLabel.text = gbcs.moneyStr;
			// timeLeft is passed to TimeSpan as ticks. setupTime marks the reference point Update
			// measures from, and the first label is drawn here so it shows before the next frame.
			if (gbcs.timeLeft >= 0 && TimeLeftLabel != null) {
				TimeLeftLabel.gameObject.SetActive(true);
				setupTime = Time.realtimeSinceStartup;
				ts = new System.TimeSpan(gbcs.timeLeft);
				string title = Caption.Get("PurchaseTimeTitleLabel");
				if (ts.Days > 0) 
				{
					if (ts.Days > 365) {
						TimeLeftLabel.text = Caption.Get("Forever");
					}else {
						TimeLeftLabel.text = string.Format("{0} {1}{2}", title, ts.Days, 
														   Caption.Get("Days"));
					}
				}
				else if (ts.Hours > 0) 
				{
					TimeLeftLabel.text = string.Format("{0} {1}{2}", title, ts.Hours, 
													   Caption.Get("Hours"));
				}
				else if (ts.Minutes > 0) 
				{
					TimeLeftLabel.text = string.Format("{0} {1}{2}", title, ts.Minutes, 
													   Caption.Get("Minutes"));
				}
				else 
				{
					TimeLeftLabel.text = string.Format("{0} {1}{2}", title, 0, 
													   Caption.Get("Minutes"));
				}
				
			}
		}
	}
	
	/// <summary>
	/// Returns true when GemBuyCounts is null, lacks the ID, or records no purchase. Any count of 1
	/// or more removes the bonus.
	/// </summary>
	public bool FirstGemHasBonus (string pid)
	{
		if (GameBiller.GemBuyCounts != null && 
			GameBiller.GemBuyCounts.ContainsKey(pid) &&
			GameBiller.GemBuyCounts[pid] >= 1) {
			return false;
		}
		return true;
	}
	
	public void PurchaseGem()
	{
		parent.PurchaseGem(productID);
	}
	
	public void ShowGiftBoxContent()
	{
		parent.ShowGiftBoxContent(GiftBoxIDs);
	}
}
