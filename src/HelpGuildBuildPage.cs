/*
 * Lets the player choose amounts of up to three materials to contribute toward a guild building's
 * next level. Setup reads the next-level data, fills each slot's type and id, and hides any slot
 * whose type is "0". Amounts live in useCount and stay between zero and the lesser of ItemNumLimit
 * and GetUseMax. A press handler records the start time and direction, Update repeats AmountUp or
 * AmountDown while the button is held and speeds up over time, and OnRelease stops it.
 * commitDisableObj shows whenever all three amounts are zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelpGuildBuildPage : MonoBehaviour
{
	public List<UILabel> nameLabel;
	public List<UILabel> UseLabel;
	public List<GameObject> useObject;
	
	public GameObject commitDisableObj;
	
	public int[] useCount;
	public string[] materialType;	
	public int[] materialID;
	
	public KnightsGuildBuilding building;
	private bool isReachMaxLv;
	
	//按著調整數量相關
	private bool onHold = false;
	/// <summary>
	/// Seconds between hold repeats. The first 10 repeats use 0.08, repeats 11 to 20 use 0.24, and
	/// later repeats use 0.25.
	/// </summary>
	private float modifiedRate_One = 0.08f;
	private float modifiedRate_Ten = 0.24f;
	private float modifiedRate_Hund = 0.25f;
	private float modifiedRate_Thou = 0.25f;
	private float startHoldRange = 0.5f;
	
	private float modifiedRate;
	private int modifiedTimes;
	/// <summary>
	/// float.MaxValue means no press is active: the elapsed time then comes out hugely negative, so
	/// Update never starts a hold.
	/// </summary>
	private float startPress = float.MaxValue;
	/// <summary>
	/// The sign picks the direction. Zero means a plain tap, which changes the amount by one.
	/// </summary>
	private int modifiedRange;
	private string activeIdx = "0";
	
	void Start()
	{
	}
	
	void Update()
	{
		// A hold starts once the button has been down for startHoldRange (0.5s).
		if (!onHold){
			if (Time.realtimeSinceStartup - startPress >= startHoldRange){
				onHold = true;
			}
		}
		
		if (onHold && (Time.realtimeSinceStartup - startPress >= modifiedRate)){
			// Restarting the timer makes the next repeat wait a full modifiedRate.
			startPress = Time.realtimeSinceStartup;

			modifiedTimes++;
			if (modifiedTimes > 30){
				modifiedRate = modifiedRate_Thou;
			}else if (modifiedTimes > 20){
				modifiedRate = modifiedRate_Hund;
			}else if (modifiedTimes > 10){
				modifiedRate = modifiedRate_Ten;
			}
			
			//數量調整
			if (modifiedRange > 0){
				if (modifiedTimes > 30){
					modifiedRange = 1000;
				}else if (modifiedTimes > 20){
					modifiedRange = 100;
				}else if (modifiedTimes > 10){
					modifiedRange = 10;
				}
				AmountUp(activeIdx);
				
			}else if (modifiedRange < 0){
				if (modifiedTimes > 30){
					modifiedRange = -1000;
				}else if (modifiedTimes > 20){
					modifiedRange = -100;
				}else if (modifiedTimes > 10){
					modifiedRange = -10;
				}
				AmountDown(activeIdx);
			}
		}
	}	
	
	public static int ItemNumLimit = 99999;
	
	public void RefreshUse(int idx)
	{
		UseLabel[idx].text = useCount[idx].ToString();
	}
	
	public void RefreshUseAll()
	{
		for(int i = 0 ; i < UseLabel.Count ; ++i){
			UseLabel[i].text = useCount[i].ToString();
		}
	}
	
	public int GetUseCount(int idx)
	{
		return useCount[idx];
	}
	
	public void ResetUse()
	{
		// A new array of three zeros; with nothing chosen, the commit-disable object shows.
		// RefreshUseAll expects UseLabel to hold no more than three labels.
		useCount = new int[3];	
		RefreshUseAll();
		commitDisableObj.SetActive(true);
	}
	
    public void Setup(KnightsGuildBuilding _building)
	{
		building = _building;
		
		// The lv+1 entry lists the materials still needed. When it is null, there is no next
		// level, so a warning is logged and every slot is hidden.
		GuildBuilding _gaveInfo = ClientData.GetGuildBuilding(building.building_id, building.lv+1);
		if (_gaveInfo == null) {
			Debug.LogWarning("Cannot upgrade to building_id:" + building.building_id + " lv:" + (building.lv+1));	
		}	
		ResetUse();
		
		materialID = new int[]{-1, -1, -1};
		materialType = new string[]{"0", "0", "0"};
		if (_gaveInfo == null) {
			for (int i = 0 ; i < useObject.Count ; ++i){
				useObject[i].SetActive(false);
			}
			return;
		}
		
		// A slot is visible only when its material type is not "0".
		useObject[0].SetActive(_gaveInfo.Material1_Type != "0");
		materialType[0] = _gaveInfo.Material1_Type;
		materialID[0] = _gaveInfo.Material1;
		SetNameLabel(0, _gaveInfo.Material1_Type, _gaveInfo.Material1);
		
		useObject[1].SetActive(_gaveInfo.Material2_Type != "0");
		materialType[1] = _gaveInfo.Material2_Type;
		materialID[1] = _gaveInfo.Material2;
		SetNameLabel(1, _gaveInfo.Material2_Type, _gaveInfo.Material2);
		
		useObject[2].SetActive(_gaveInfo.Material3_Type != "0");
		materialType[2] = _gaveInfo.Material3_Type;
		materialID[2] = _gaveInfo.Material3;
		SetNameLabel(2, _gaveInfo.Material3_Type, _gaveInfo.Material3);
	}

	/// <summary>
	/// An unrecognised type leaves the label unchanged.
	/// </summary>
	void SetNameLabel(int idx, string type, int id)
	{
		switch(type)
		{
		case "item":
			nameLabel[idx].text = Caption.GetItemCaption(ShopItemType.Item, id, CaptionType.Name);
			break;
		case "gold":
			nameLabel[idx].text = Caption.Get("Gold");
			break;
		case "gem":
			nameLabel[idx].text = Caption.Get("Gem");
			break;
		case "KP":
			nameLabel[idx].text = "KP";//非Caption.Get()
			break;
		}
	}
	
	public void SetUseMax(string idxStr)
	{
        ButtonSFX.ins.Click ();
		int idx = System.Convert.ToInt32(idxStr);
		useCount[idx] = GetUseMax(idx);
		RefreshUse(idx);
        UpdateCommitDisable();
	}
	
	/// <summary>
	/// Returns the lesser of what the player owns and what is still required. For example, if 500
	/// gold is required, the building already holds 200 and the player has 1000, the result is
	/// min(1000, 300) = 300. An index outside 0 to 2 returns 0.
	/// </summary>
	private int GetUseMax(int idx)
	{
		string materialType = string.Empty;
		int item_id = -1;
		int maxRequirement = 0;
		
		GuildBuilding _gaveInfo = ClientData.GetGuildBuilding(building.building_id, building.lv+1);
		if (_gaveInfo == null) {
			Debug.LogWarning("Cannot upgrade to building_id:" + building.building_id + " lv:" + (building.lv+1));	
		}	
		
		if (idx == 0){
			materialType = _gaveInfo.Material1_Type;
			item_id = _gaveInfo.Material1;
			maxRequirement = _gaveInfo.Material1_num;
		}
		else if (idx == 1){
			materialType = _gaveInfo.Material2_Type;
			item_id = _gaveInfo.Material2;
			maxRequirement = _gaveInfo.Material2_num;
		}
		else if (idx == 2){
			materialType = _gaveInfo.Material3_Type;
			item_id = _gaveInfo.Material3;
			maxRequirement = _gaveInfo.Material3_num;
		}
		
		switch(materialType)
		{
		case "item":
			return Mathf.Min(ClientData.instance.GetItemNum(item_id), 
			                 GetRequirement(maxRequirement, materialType, item_id) );
		case "gold":
			return Mathf.Min(ClientData.instance.UserData.gold, 
			                 GetRequirement(maxRequirement, materialType, 0) );
		case "gem":
			return Mathf.Min(ClientData.instance.UserData.gem, 
			                 GetRequirement(maxRequirement, materialType, 0) );
		case "KP":
			return Mathf.Min(ClientData.instance.UserData.karma, 
			                 GetRequirement(maxRequirement, materialType, 0) );
		default:
			return 0;
		}
	}	
	
	//回傳 costMax - 已投入數量
	private int GetRequirement(int maxRequirement, string type, int id)
	{
		int myCost = maxRequirement;
		for(int i = 0 ; i < building.resource.Count ; ++i){
			if (building.resource[i].type == type && building.resource[i].id == id){
				myCost = (maxRequirement - building.resource[i].num);
			}
		}
		return myCost;
	}

	public void AmountUp(string idxStr)
	{
		activeIdx = idxStr;
		int idx = System.Convert.ToInt32(idxStr);
		// A tap (modifiedRange 0) adds one, while a hold adds the current step.
		useCount[idx] = (modifiedRange == 0)? useCount[idx] + 1 : useCount[idx] + modifiedRange;

		bool invalidVal = false;
		
		// The clamps run in order: ItemNumLimit, then the remaining maximum, then the zero floor.
		if (useCount[idx] > ItemNumLimit){
			useCount[idx] = ItemNumLimit;
			invalidVal = true;
		}

		int useMax = GetUseMax(idx);
		if (useCount[idx] > useMax){
			useCount[idx] = useMax;
			invalidVal = true;
		}
		
		if (useCount[idx] < 0){
			useCount[idx] = 0;
			invalidVal = true;
		}
			
		RefreshUse(idx);
		UpdateCommitDisable();
		
		// Any clamp ends the hold through OnRelease and plays the cancel sound, so repeating stops
		// at the limit.
		if (invalidVal){
			OnRelease();
			ButtonSFX.ins.Cancel();
		}else{
			ButtonSFX.ins.Ok ();
		}
	}

	public void AmountDown(string idxStr)
	{
		activeIdx = idxStr;
		int idx = System.Convert.ToInt32(idxStr);
		// The step is always subtracted as a positive size. Only the zero floor applies on the way
		// down.
		useCount[idx] = (modifiedRange == 0) ? (useCount[idx] - 1) : (useCount[idx] - Mathf.Abs(modifiedRange));
		
		bool invalidVal = false;
		if (useCount[idx] < 0){
			useCount[idx] = 0;
			invalidVal = true;
		}

		RefreshUse(idx);
		UpdateCommitDisable();
		
		if (invalidVal){
			OnRelease();
			ButtonSFX.ins.Cancel();
		}else{
			ButtonSFX.ins.Ok ();
		}
	}
	
	public void UpdateCommitDisable()
	{
		commitDisableObj.SetActive((useCount[0] == 0) && (useCount[1] == 0) && (useCount[2] == 0));
	}
	
	public void OnPressAmountUp(string idxStr)
	{
		activeIdx = idxStr;
		int idx = System.Convert.ToInt32(idxStr);
		// Starts the hold timer and resets the acceleration to step 1 at the fastest rate.
		startPress = Time.realtimeSinceStartup;
		modifiedTimes = 0;
		modifiedRange = 1;
		modifiedRate = modifiedRate_One;
	}
	
	public void OnPressAmountDown(string idxStr)
	{
		activeIdx = idxStr;
		int idx = System.Convert.ToInt32(idxStr);
		startPress = Time.realtimeSinceStartup;
		modifiedTimes = 0;
		modifiedRange = -1;
		modifiedRate = modifiedRate_One;
	}

	public void OnRelease()
	{
		// Stops the hold, and a step of zero makes later taps change the amount by one.
		startPress = float.MaxValue;
		onHold = false;
		modifiedTimes = 0;
		modifiedRange = 0;
	}
	
	public void Cancel()
	{
        ButtonSFX.ins.Cancel ();

		// Only hides the page; useCount keeps its values until the next Setup or ResetUse.
		this.gameObject.SetActive(false);
	}
	
}
