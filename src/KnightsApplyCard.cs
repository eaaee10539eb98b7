/*
 * Fills one row of a guild application list from a member's user data, an optional avatar and a
 * message. It returns false when the user data or the leader unit can't be found. It shows the
 * leader unit's head, level and rarity, a display name and how long ago the member's lastAPUpdate
 * time was.
 */
using UnityEngine;
using System;

public class KnightsApplyCard : MonoBehaviour 
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel lastLoginLabel;
	public UnitsCard LeaderUnit;
	public UILabel msgLabel;
	public CheckBox checkBox;
	public string UID;
	
	private int Lv;
	private AvatarObject ao;
	
	public bool Setup(string memberUID, string msg, AvatarObject aObj, UserDataObject uObj = null)
	{
		// User data is looked up by UID only when the caller passes none.
		if(uObj == null) uObj = ClientData.instance.GetUserDataWithUID(memberUID);
		if(uObj ==null) return false;
		checkBox.IsChecked = false;
		
		UnitObject leaderUnitObj = uObj.GetLeader();
		
		int mainUnitID = UserDataObject.GetMainUnitID(uObj);
		string pcName = uObj.GetUnitObjByID(mainUnitID).GetLocalName();
		
		
		if(leaderUnitObj == null) return false;
		int LeaderID = leaderUnitObj.id;
		
		UID = memberUID;
		Lv = leaderUnitObj.GetLv();
		ao = aObj;
		
		if(ao !=null)
		{	
			// The avatar's name replaces the main unit's local name.
			pcName = ao.name;
		}
		LeaderUnit.Setup( LeaderID, UnitCardType.onlyhead, false, false,UID, ao);
		if(UnitDataObject.IsMyMainUnit(LeaderID))
		{
			LeaderUnit.NameLabel.text = string.Empty;
		}
		LeaderUnit.Rare.star = ClientData.GetUnitData(LeaderID).rare;
		LeaderUnit.SetBorder(ClientData.GetUnitData(LeaderID).rare);
		nameLabel.text = pcName;
		if(msgLabel != null)
		{
			msgLabel.text = msg;
		}
		if(lastLoginLabel!= null)
		{
			DateTime today = ClientData.GetApproxServerTime(false);
			// lastAPUpdate is read as seconds from 1970-01-01: 1000 times 10000 converts it to
			// 100 ns ticks, and 9 hours shifts the time zone.
			DateTime acceptDate = new DateTime(1970, 1, 1).AddTicks(uObj.lastAPUpdate * 1000L* 10000L);
			acceptDate = acceptDate.AddHours(9);
			
			TimeSpan ts = new TimeSpan(today.Ticks - acceptDate.Ticks);
	
			// {0:#} rounds to a whole number, so 2.6 days reads 3 followed by the DayAgo caption.
			// Under one hour shows Now, and anything in between shows rounded hours.
			if(ts.TotalDays >= 1)
			{
				lastLoginLabel.text = string.Format("{0:#}",ts.TotalDays) + Caption.Get("DayAgo");
			}
			else if(ts.TotalHours < 1)
			{
				lastLoginLabel.text = Caption.Get("Now");
			}
			else
			{
				lastLoginLabel.text = string.Format("{0:#}",ts.TotalHours) + Caption.Get("HourAgo");
			}
		}
		levelLabel.text = "Lv."+Lv.ToString();
		return true;
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
