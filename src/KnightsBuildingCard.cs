/*
 * Shows one guild building: its icon, name, current effect, next-level effect, the materials still
 * needed and whether the donate button looks active. Setup reads the building's state and looks up
 * the current and next level definitions. It stores the current definition in gbData, which
 * GetBuildingRestTime reads. When a shown level is of type 10, GetInfoString sets
 * isNeedRefreshInfo, and Update then rewrites the first info label every frame with the gift
 * timer. ShowCondition opens a message listing the next level's requirements.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class KnightsBuildingCard : MonoBehaviour
{
	public UISprite buildingIcon;
	public UILabel buildingNameLabel;
	public List<UILabel> buildingInfoLabel;
	public UIButton donateButton;
	public GameObject disableObj;
	/// <summary>
	/// True when the next level exists, is available and meets both conditions, or when the
	/// building has click_on set to 1.
	/// </summary>
	public bool canDonate = false;
	public UILabel donateButtonLabel;
	public KnightsGuildBuilding buildingData;

	private static UIAtlas defaultItemAtlas = null;
	
	private GuildBuilding gbData;
	private bool isNeedRefreshInfo;
	
	void Awake()
	{
		if(defaultItemAtlas == null)
		{
			// This is a shared fallback atlas, taken from the first card to wake and used when an
			// external building atlas fails to load.
			defaultItemAtlas = buildingIcon.atlas;
		}
	}
	
	public void Clear()
	{
		buildingData = null;
		isNeedRefreshInfo = false;
	}
	
	public void Setup(KnightsGuildBuilding building)
	{
		canDonate = false;
		// Clear also stops the per-frame timer refresh until GetInfoString sets it again.
		Clear();
		buildingData = building;
		
		if(buildingData == null)
		{
			Debug.LogWarning("KnightsGuildBuilding is null!!");
			return;
		}
		
		// A level 0 building hides this card and returns before any label is touched.
		if(buildingData.lv == 0)
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		GuildBuilding guildBuilding = ClientData.GetGuildBuilding(buildingData.id);
		if(guildBuilding == null)
		{
			Debug.LogWarning("GuildBuilding is null!! id:" + buildingData.id);
			return;
		}
		
		// gbData must be stored before GetInfoString runs, because the type 10 text reads it.
		gbData = guildBuilding;
		
		GuildBuilding nextLvGuildBuilding = ClientData.GetGuildBuilding(guildBuilding.building_id, guildBuilding.lv+1);

		string path;
		string name;
		if(ClientData.extIconsMap.GetPathAndName(IconType.Building, guildBuilding.id, out path, out name))
		{
			buildingIcon.atlas = AssetManager.GetInstance().LoadTextureAtlas(path);
			buildingIcon.spriteName = name;
			
			if(buildingIcon.atlas == null)
			{
				buildingIcon.atlas = defaultItemAtlas;
				buildingIcon.spriteName = guildBuilding.Look;
			}
			
		}else
		{
			buildingIcon.spriteName = guildBuilding.Look;
		}
		
		buildingNameLabel.text = Caption.Get(guildBuilding.name);

		string thisBuildingStr = GetInfoString(guildBuilding);
		
		string nextBuildingStr = string.Empty;
		string expString = string.Empty;
		
		// Without an available next level, the next effect and the materials read None and
		// donating is off.
		if(nextLvGuildBuilding == null || nextLvGuildBuilding.available == 0)
		{
			nextBuildingStr = Caption.Get("None");
			expString = Caption.Get("None");
			canDonate = false;
		}
		else
		{
			nextBuildingStr = GetInfoString(nextLvGuildBuilding);
			
			// A material type of "0" marks an empty slot. Slots 2 and 3 are appended, one per
			// line, only when slot 1 is used.
			if(nextLvGuildBuilding.Material1_Type == "0")
			{
				expString = Caption.Get("None");
			}
			else
			{
				expString = GetRequirementString(nextLvGuildBuilding.Material1_Type, nextLvGuildBuilding.Material1, nextLvGuildBuilding.Material1_num);
			
				if(nextLvGuildBuilding.Material2_Type != "0")
				{
					expString += "\n" + GetRequirementString(nextLvGuildBuilding.Material2_Type, nextLvGuildBuilding.Material2, nextLvGuildBuilding.Material2_num);
				}
				if(nextLvGuildBuilding.Material3_Type != "0")
				{
					expString += "\n" + GetRequirementString(nextLvGuildBuilding.Material3_Type, nextLvGuildBuilding.Material3, nextLvGuildBuilding.Material3_num);
				}
			}
			
			// Both conditions must hold, and a condition of type 0 counts as met.
			bool reachCondition = IsReachCondition(nextLvGuildBuilding.Condition1_Type, nextLvGuildBuilding.Condition1_p1, nextLvGuildBuilding.Condition1_p2)
				&& IsReachCondition(nextLvGuildBuilding.Condition2_Type,  nextLvGuildBuilding.Condition2_p1, nextLvGuildBuilding.Condition2_p2);
			
			canDonate = reachCondition;
		}
		
		// With click_on set to 1 the button stays active even with no next level, and its label
		// switches to UseGuildBuild.
		if(guildBuilding.click_on == 1)
		{
			canDonate = true;
		}
		
		ButtonSwitch(donateButton.gameObject, canDonate);
		buildingInfoLabel[0].text = thisBuildingStr;
		buildingInfoLabel[1].text =  nextBuildingStr;
		buildingInfoLabel[2].text = expString;
		
		donateButtonLabel.text = Caption.Get(guildBuilding.click_on == 1 ? "UseGuildBuild" : "donate");
		
		// D8 pads the id to eight digits, so 42 becomes 00000042 and string order matches id order
		// for non-negative ids of up to eight digits.
		this.gameObject.name = building.id.ToString("D8");
	}
	
	public void ShowCondition()
	{
		GuildBuilding guildBuilding = ClientData.GetGuildBuilding(buildingData.id);
		if(guildBuilding == null)
		{
			Debug.LogWarning("GuildBuilding is null!! id:" + buildingData.id);
			return;
		}
		
		GuildBuilding nextLvGuildBuilding = ClientData.GetGuildBuilding(guildBuilding.building_id, guildBuilding.lv+1);

		if(nextLvGuildBuilding != null && nextLvGuildBuilding.available == 1)
		{
			string hintStr = string.Empty;
			string tempStr = string.Empty;
			
			tempStr = GetConditionString(nextLvGuildBuilding.Condition1_Type, nextLvGuildBuilding.Condition1_p1, nextLvGuildBuilding.Condition1_p2);
			hintStr = tempStr;
			tempStr = GetConditionString(nextLvGuildBuilding.Condition2_Type, nextLvGuildBuilding.Condition2_p1, nextLvGuildBuilding.Condition2_p2);
			// The newline is added only when the first condition produced text.
			hintStr = hintStr + (hintStr.Length > 0?"\n":string.Empty) + tempStr;
			
			BaseLobbyMode.instance.OpenFixedMsg(Caption.Get("BuildingCondition"),hintStr, null);
		}
		else
		{
			BaseLobbyMode.instance.OpenFixedMsg(Caption.Get("donate"),Caption.Get("LevelUpMax"), null);
		}
	}
	
	string GetConditionString(int type, int p1, int p2)
	{
		// Types mirror IsReachCondition: 1 is guild level and 4 is contribution, both with p2 as
		// the threshold. 2 is achievement p1, and 3 is building p1 at level p2.
		if(type == 0) return string.Empty;
		if(ClientData.instance.UserData.KnightsGuild == null) return string.Empty;
		switch(type)
		{
			case 1:
				return Caption.Get("BuildingCondition_1", new string[]{p2.ToString()});
			case 2:
				GuildAchievement achieve = ClientData.GetGuildAchievement(p1);
				if(achieve == null)
				{
					Debug.LogWarning("GuildAchievement is null!! id:" + p1);
					return string.Empty;
				}
				return Caption.Get("BuildingCondition_2", new string[]{achieve.name});
			case 3:
				GuildBuilding building = ClientData.GetGuildBuilding(p1, p2);
				if(building == null)
				{
					Debug.LogWarning("GuildBuilding is null!! id:" + p1);
					return string.Empty;
				}
				return Caption.Get("BuildingCondition_3", new string[]{Caption.Get(building.name)});
			case 4:
				return Caption.Get("BuildingCondition_4", new string[]{p2.ToString()});
			default:
				break;
		}
		return string.Empty;
	}
	
	void ButtonSwitch(GameObject target, bool turnOn)
	{	
		List<UIWidget> allWidget = new List<UIWidget>();
		
		// Iterating a Transform visits only its direct children, and labels among them are left
		// uncoloured.
		foreach(Transform ts in target.transform)
		{
			UIWidget uw = ts.GetComponent<UIWidget>();
			if(uw != null)
			{
				allWidget.Add(uw);
			}
		}
		
		for(int i =0; i< allWidget.Count; i++)
		{
			if(allWidget[i].GetComponent<UILabel>() == null)
			{
				allWidget[i].color = turnOn?Color.white:Color.grey;		
			}
		}
		
		UIButton bt = target.GetComponent<UIButton>();
		
		if(bt !=null)
		{
			// Only colours change here, and the button's collider and enabled state are left as
			// they are.
			bt.pressed = turnOn?Color.white:Color.grey;
			bt.hover = turnOn?Color.white:Color.grey;
		}
	}
	
	bool IsReachCondition(int type, int p1, int p2)
	{
		// Type 0 counts as met, but any other condition fails when the player has no guild.
		if(type == 0) return true;
		if(ClientData.instance.UserData.KnightsGuild == null) return false;
		switch(type)
		{
			case 1:
				return ClientData.instance.UserData.KnightsGuild.level >= p2;
			case 2:
			// Met when an active achievement has the id p1.
			for(int i =0; i< ClientData.instance.UserData.KnightsGuild.achievements.Length; i++)
			{
				if(ClientData.instance.UserData.KnightsGuild.achievements[i].active && ClientData.instance.UserData.KnightsGuild.achievements[i].id == p1)
				{
					return true;
				}
			}
			return false;
			case 3:
			if(ClientData.instance.UserData.GuildBuildings == null) return false;
			// Met when any owned building with building_id p1 is at level p2 or higher.
			for(int i =0; i<ClientData.instance.UserData.GuildBuildings.Count; i++)
			{
				if(ClientData.instance.UserData.GuildBuildings[i].building_id == p1 && ClientData.instance.UserData.GuildBuildings[i].lv >= p2)
				{
					return true;			
				}
			}

			return false;
			case 4:
			return ClientData.instance.UserData.KnightsGuild.contribution >= p2;
			default:
				break;
		}
		return false;
	}
	
	string GetInfoString(GuildBuilding gb)
	{
		string str = string.Empty;
		switch(gb.type)
		{
		case 2:
			// parameter1 is shown in tenths with one decimal, for example 25 gives 2.5.
			str = Caption.Get("BuildingTypeInfo_2",
				new string[]{Caption.Get("Skill_Type_"+gb.target1),(gb.parameter1/10f).ToString("F1")});
			break;
		case 3:
			str = Caption.Get("BuildingTypeInfo_3",
				new string[]{Caption.Get("Elem_"+gb.target1),(gb.parameter1/10f).ToString("F1")});
			break;
		case 10:
			// Type 10 shows a live timer, so Update keeps rewriting the first info label.
			isNeedRefreshInfo = true;
			str = GetBuildingRestTime();
			break;
		default:
			// Other types use a caption keyed by the definition id.
			str = Caption.Get("BuildingTypeInfo_"+gb.id);
			break;
		}
		return str;
	}
	
	string GetRequirementString(string type, int id, int maxRequirement)
	{
		string str = string.Empty;
		switch(type)
		{
			case "item":
				str = Caption.GetItemCaption(ShopItemType.Item,id, CaptionType.Name) + " " + GetRequirement(type, id, maxRequirement);
				break;
			case "gold":
				str = Caption.Get("Gold") + " " + GetRequirement(type, id, maxRequirement);
				break;
			case "gem":
				str = Caption.Get("Gem") + " " + GetRequirement(type, id, maxRequirement);
				break;
			case "KP":
				str = "KP" + " " + GetRequirement(type, id, maxRequirement);
				break;
		}
		
		return str;
	}
	
	/// <summary>
	/// Returns what is still needed: the requirement minus the amount already donated for that type
	/// and id, for example 500 minus 120 gives 380. With no matching entry the full requirement is
	/// returned, and if several entries match, the last one wins.
	/// </summary>
	int GetRequirement(string type, int id, int maxRequirement)
	{
		int current = maxRequirement;
		for(int i =0; i< buildingData.resource.Count; i++)
		{
			if(buildingData.resource[i].type == type && buildingData.resource[i].id == id)
			{
				current = maxRequirement - buildingData.resource[i].num;
			}
		}
		return current;
	}
	
	string GetBuildingRestTime()
	{
		string str = string.Empty;
		string restTimeString = string.Empty;
		// Splits parameter1 seconds into parts, for example 90061 gives 1 day, 1 hour, 1 minute
		// and 1 second. Parts equal to 0 are left out, so 3600 shows only the hour.
		int days = Mathf.FloorToInt(gbData.parameter1 /86400);
		int hours = Mathf.FloorToInt((gbData.parameter1 %86400) /3600);
		int mins = Mathf.FloorToInt((gbData.parameter1 %3600) /60);
		int secs = Mathf.FloorToInt(gbData.parameter1 %60);
		if(days > 0)
		{
			restTimeString += days.ToString() + Caption.Get("timeDays");
		}
		if(hours > 0)
		{
			restTimeString += hours.ToString() + Caption.Get("timeHours");
		}
		if(mins > 0)
		{
			restTimeString += mins.ToString() + Caption.Get("timeMins");
		}
		if(secs > 0)
		{
			restTimeString += secs.ToString() + Caption.Get("timeSecs");
		}
		
		str = Caption.Get("BuildingTypeInfo_10", new string[]{restTimeString});
		str += "\n\n";
		
		string lastTimeStr = ClientData.instance.UserData.buildingDate500;
		// A null or empty last date shows the gift as ready.
		if(lastTimeStr == null || lastTimeStr == string.Empty)
		{
			str += Caption.Get("CanReceiveBuildingGift");
			return str;
		}
		
		DateTime date;
		date = new DateTime();
		DateTime now = ClientData.GetApproxServerTime(false);
		
		// When parsing fails, date becomes DateTime.MinValue, so the next gift time lies in the
		// past and the gift shows as ready.
		DateTime.TryParseExact(lastTimeStr,"ddd MMM dd yyyy HH:mm:ss 'GMT+0800 (CST)'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out date);
		DateTime nextGiftDate = date.AddSeconds(gbData.parameter1);
		long restData = nextGiftDate.Ticks-now.Ticks;
		
		TimeSpan ts = new TimeSpan(restData);
		if(restData <= 0)
		{
			str += Caption.Get("CanReceiveBuildingGift");
		}
		else
		{
			// From one minute up, only hours and minutes are shown, so 90 minutes reads 1 hour 30
			// minutes. Under a minute, only seconds are shown.
			if(ts.TotalMinutes >= 1)
			{
				str += Caption.Get("ReceiveBuildingNextTime")+ "\n" + ts.Hours.ToString() + Caption.Get("timeHours") + ts.Minutes.ToString() + Caption.Get("timeMins");
			}
			else
			{
				str += Caption.Get("ReceiveBuildingNextTime") + "\n" + ts.Seconds.ToString() + Caption.Get("timeSecs");
			}
		}
		return str;
	}
	
	void Start()
	{
		
	}

	void Update()
	{
		// Runs every frame while a type 10 building is shown, so the countdown stays current.
		if(isNeedRefreshInfo)
		{
			buildingInfoLabel[0].text = GetBuildingRestTime();
		}
	}
}
