/*
 * Card for one activity-store zone. Set copies the zone's name, ID and begin and end dates into a
 * TimePeriod with hourEnd 24. Update refreshes the remaining-time label and the map texture every
 * frame. Click opens the zone on the target page only while the approximate server time lies
 * inside the period.
 */
using UnityEngine;

public class PurchaseZoneCard : MonoBehaviour 
{
	public PurchaseThingsPage TargetPage;		
	public UILabel NameLabel;	
	public UILabel TimeLabel;
	public UITexture MapTexture;
	
	[SerializeField] int purchaseActivityID;
	TimePeriod time = new TimePeriod();
	
	[HideInInspector] public Texture2D mapTextureSource;
	
	void Start()
	{
		
	}
	
	void Update()
	{ 
		ShowLeftTime();
		
		// mapTextureSource is assigned from outside; until it is set, the map texture object stays
		// hidden.
		if (MapTexture != null && mapTextureSource != null) {
			MapTexture.gameObject.SetActive(true);
			MapTexture.mainTexture = mapTextureSource;
		}else if (MapTexture != null) {
			MapTexture.gameObject.SetActive(false);
		}
	}
	
	public void Set(ClientData.ActivityStoreZone data)
	{
		time.dateBegin = data.beginTime;
		time.dateEnd = data.endTime;
		time.hourEnd = 24;
		
		NameLabel.text = Caption.Get(data.name);
		purchaseActivityID = data.id;
	}
	
	public void EnterSection()
	{
		TargetPage.ClickActivityZone(purchaseActivityID, time);
	}
	
	//計算新增商品的剩餘時間
	void ShowLeftTime()
	{
		// A zone with no dates, or with both dates empty, is shown as "Forever". The same unit
		// choice as the purchase item card applies otherwise, so 1 day 20 hours shows "1" days.
		if((time.dateBegin == null && time.dateEnd == null) || (time.dateBegin == string.Empty && time.dateEnd == string.Empty))
		{
			TimeLabel.text = Caption.Get("Forever");
		}
		
		else
		{
			System.DateTime finalDateTime = ClientData.GetApproxServerTime();
			if(time.IsInTime(finalDateTime))
			{
				System.TimeSpan intervalTime = time.GetEndTime() - finalDateTime;
				if(intervalTime.Days > 365) {
					TimeLabel.text = Caption.Get("Forever");
				}else if(intervalTime.Days != 0 )
				{
					TimeLabel.text = intervalTime.Days.ToString() + Caption.Get("Days");
				}
				else if(intervalTime.Hours != 0)
				{
					TimeLabel.text = intervalTime.Hours.ToString() + Caption.Get("Hours");
				}
				else 
				{
					TimeLabel.text = intervalTime.Minutes.ToString() + Caption.Get("Minutes");
				}
			}
			else
			{
				TimeLabel.text = Caption.Get("OutOfTime");
			}
		}
	}
	
	public void Click()
	{
		// Clicks outside the period do nothing.
		System.DateTime finalDateTime = ClientData.GetApproxServerTime();
		
		if(time.IsInTime(finalDateTime))
		{
			EnterSection();
		}
	}
}
