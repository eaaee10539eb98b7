/*
 * Shows a unit's promotion screen: a before/after pair of unit cards and a grid of requirement
 * cards built from the unit's promotion entry in ClientData. OnOpen takes the unit id from the
 * backStatus card and hides that card. It enables the commit button only when CanPromotion passes,
 * then builds the cards. OnClose destroys the requirement cards and shows backStatus again.
 * Committing goes through a confirmation dialog into the Promoting coroutine, which calls the
 * server and refreshes user data, then either reports an error or closes the pages and returns to
 * the team view.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TransferPage : UIFramePage
{
	public UnitDetailPage Root;
	public UnitsCard backStatus;
	public UIButton CommitButton;
	public UILimitCount NowLimit;
	public UILabel NowLvLabel;
	
	public UISprite BasePromoteCheck;
    public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public GameObject LvLimitConditionCard;
	
    public GameObject UnitBefore;
    public UnitsCard BeforeUnitsCard;
    public GameObject UnitAfter;
    public UnitsCard AfterUnitsCard;
	
    public GameObject PromoteCardPrefab;

	public int unitID;

	/// <summary>
	/// Every requirement card made by GenCard, kept so clearList can destroy them; null until the
	/// first clearList call creates it.
	/// </summary>
	private List<PromotionCard> conditionList;
	/// <summary>
	/// Set by SetupUnitInfo; while false, SwitchUnitInfo keeps the after card hidden.
	/// </summary>
	private bool hasPromotionData;

	private delegate void nonParamFunc();
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public override void OnOpen (string[] param)
	{
		if(backStatus != null)
		{
			// unitID must be set before CanPromotion and the setup calls below, which all look it
			// up.
			unitID = backStatus.unitID;
			backStatus.gameObject.SetActive(false);
		}
		if(CanPromotion() == true)
		{
			CommitButton.isEnabled = true;
		}
		else
		{
			CommitButton.isEnabled = false;
		}
		SetupUnitInfo();
		openConditionList();
		
		base.OnOpen(param);
	}
	
	public override void OnClose()
	{
		// Destroys the requirement cards before the page goes away; Root is refreshed only when a
		// backStatus card exists to return to.
		clearList();
		if(backStatus != null)
		{
			Root.Refresh();
			backStatus.gameObject.SetActive(true);
		}
		
		base.OnClose();
    }
	
    public void openConditionList ()
    {
        // Destroys cards from a previous opening, or creates the list on the first call, so
        // GenCard always has a list to add to.
        clearList();

        UnitPromotionObject item
        = ClientData.GetPromotionObject(unitID);
		
		if(TheScroll != null)
		{
			TheScroll.ResetPosition();
		}

        UnitObject unitObj = ClientData.instance.GetUnit(unitID);

        NowLvLabel.text = "Lv." + unitObj.GetLv().ToString();
        NowLimit.limit = unitObj.limit;
        // For the main unit both labels are left as they are; for any other unit the level label
        // is hidden and the limit display is shown.
        if (UnitDataObject.IsMyMainUnit(unitID))
        {
        }
        else
        {
            NowLvLabel.gameObject.SetActive (false);
            NowLimit.gameObject.SetActive (true);
        }

        PromotionCard.SetReach(CanPromotion(), BasePromoteCheck);

		// The level-limit condition card is shown only for units other than the main unit.
		LvLimitConditionCard.SetActive(UnitDataObject.IsMyMainUnit(unitID) == false);

        // Without a promotion entry the header is still filled in, but no requirement cards are
        // made.
        if (item == null) return;
		
        foreach (int eachItem in item.item)
        {
            PromotionCard theCard = GenCard();

            // Each listed item gets its own card with a count of 1.
            theCard.Setup(eachItem, 1);
        }

        // Slot 0 maps to card index 17 and slots 1 to 6 map to i + 2, so slot 3 gives index 5.
        // Entries below 1 are skipped, and the loop stops at slot 7.
        for (int i = 0; i < item.breakThrough.Length; i++)
        {
            int breakLimit = item.breakThrough[i];

            if (breakLimit < 1) continue;

            int index = -1;

            if (i == 0)
            {
                index = 17;
            }
            else if (i > 0 && i < 7)
            {
                index = i + 2;
            }
            else break;

            PromotionCard theCard = GenCard();

            theCard.Setup(index, breakLimit);
        }

        // One currency card per positive amount; zero or negative amounts add nothing.
        if (item.gold > 0)
        {
            PromotionCard theCard = GenCard();
            theCard.SetupCurrency ("gold", item.gold);
        }

        if (item.gem > 0)
        {
            PromotionCard theCard = GenCard();
            theCard.SetupCurrency ("gem", item.gem);
        }

        if (item.kp > 0)
        {
            PromotionCard theCard = GenCard();
            theCard.SetupCurrency ("karma", item.kp);
        }

        // The grid lays out its new children on its next update, and the scroll view is reset
        // again now that the cards have been added.
        TheGrid.repositionNow = true;
		if(TheScroll != null)
		{
	        TheScroll.ResetPosition();
		}
    }

    /// <summary>
    /// Instantiates the prefab under TheGrid with a reset local transform, activates it and
    /// registers its PromotionCard in conditionList so clearList can destroy it later. The list
    /// must already exist, which clearList ensures.
    /// </summary>
    public PromotionCard GenCard()
    {
        GameObject NewItem = Instantiate(PromoteCardPrefab) as GameObject;

        TheGrid.AddChild(NewItem.transform);
		
		MiscUtilities.ResetLocalTransformation(NewItem.transform);
		
        NewItem.SetActive(true);

        PromotionCard theCard = NewItem.GetComponent<PromotionCard>();

        conditionList.Add(theCard);

        return theCard;
    }
	
	public void clearList()
	{
        if (conditionList == null)
        {
            conditionList = new List<PromotionCard>();
        }
        else
        {
			foreach(PromotionCard item in conditionList)
			{
                Destroy(item.gameObject);
            }
			conditionList.Clear();
        }
	}
	
	public void SetupUnitInfo()
	{
        // The before card reads backStatus.unitID directly, while the promotion lookup further
        // down uses unitID; OnOpen makes the two equal.
        BeforeUnitsCard.Setup(backStatus.unitID, UnitCardType.fulldetail, true, false);

        UnitDataObject beforeUnitDataObj = ClientData.GetUnitData(backStatus.unitID);
        UnitObject beforeUnitObj = ClientData.instance.GetUnit(backStatus.unitID);

        // A unit the player does not own falls back to a level-one unit object so its level and
        // limit can still be read.
        if (beforeUnitObj == null)
        {
            beforeUnitObj = UnitsCard.GetLvOneUnitObject(
                backStatus.unitID);
        }

        UnitObject beforeUnitLvLimitObj = UnitsCard.CreateUnitObjectLvLimit(
            backStatus.unitID,
            beforeUnitObj.GetLv(), 
            beforeUnitObj.limit);

        BeforeUnitsCard.SetAbility(beforeUnitLvLimitObj);

        if (BeforeUnitsCard.LvLabel != null)
        {
            BeforeUnitsCard.LvLabel.text = "Lv." + beforeUnitLvLimitObj.GetLv();
            BeforeUnitsCard.LvLabel.gameObject.SetActive(true);
        }
        
        if (BeforeUnitsCard.MaxLvLabel != null)
        {
            // Max level is the base cap plus 5 per limit step: a cap of 40 with limit 2 shows 50.
            BeforeUnitsCard.MaxLvLabel.text = (beforeUnitDataObj.levelCap + (beforeUnitLvLimitObj.limit * 5)).ToString();
        }

        UnitPromotionObject promote = ClientData.GetPromotionObject(unitID);
        if (promote == null)
        {
            // hasPromotionData must be cleared before SwitchUnitInfo, which uses it to show only
            // the before card.
            hasPromotionData = false;
            SwitchUnitInfo();
            return;
        }

        hasPromotionData = true;

        AfterUnitsCard.Setup(promote.promote, UnitCardType.fulldetail, true, false);

        UnitDataObject afterUnitDataObj = ClientData.GetUnitData(promote.promote);
		
		//after promotion, unit is init with limit 0
		UnitObject afterUnitLvLimitObj = UnitsCard.CreateUnitObjectLvLimit(
			promote.promote, 
			1, // lvl 
			0); // limit
        AfterUnitsCard.SetAbility(afterUnitLvLimitObj);

        if (AfterUnitsCard.LvLabel != null)
        {
	        AfterUnitsCard.LvLabel.text = "Lv." + afterUnitLvLimitObj.GetLv();
	        AfterUnitsCard.LvLabel.gameObject.SetActive(true);
        }

        if (AfterUnitsCard.MaxLvLabel != null)
        {
            // With limit 0 this shows the target unit's base cap unchanged.
            AfterUnitsCard.MaxLvLabel.text = (afterUnitDataObj.levelCap + (afterUnitLvLimitObj.limit * 5)).ToString();
        }

        // Both cards start active; the first SwitchUnitInfo call then hides the after card.
        UnitBefore.SetActive(true);
        UnitAfter.SetActive(true);
	}

    /// <summary>
    /// Returns false when the unit has no promotion entry. Otherwise the main unit below its max
    /// level passes, and every other case needs a limit of at least 6. A non-main unit at limit 5
    /// fails and at limit 6 passes.
    /// </summary>
    private bool CanPromotion ()
    {
        UnitPromotionObject promote = ClientData.GetPromotionObject(unitID);
        if (promote == null)
        {
            return false;
        }

        bool result = true;
		
		//check unit lvl and limit
        UnitObject unitObj = ClientData.instance.UserData.GetUnitObjByID (unitID);
		
        if (UnitDataObject.IsMyMainUnit(unitID) && unitObj.GetLv() != unitObj.GetMaxLv())
        {
        }
        else if (unitObj.limit < 6)
        {
            result = false;
        }

        return result;
    }

	
	public void ClickPromotion()
	{
		// Asks for confirmation first. The callback stops any Promoting run by name and starts a
		// new one on the CoroutineHub, so the coroutine runs on the hub's object rather than on
		// this page.
		BaseLobbyMode.instance.OpenMsg(
			Caption.Get("Transfer"),
			Caption.Get("Transfer_Tips"),
			(GameObject go) => {
			CoroutineHub.GetInstance().StopCoroutine("Promoting");
			CoroutineHub.GetInstance().StartCoroutine(Promoting());
		});
	}
	
	public IEnumerator Promoting()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string, object> param = new Dictionary<string, object>();
		ServerResponseObject response = new ServerResponseObject();
		param.Add ("unitId", backStatus.unitID);

		// The inner coroutines are stepped by hand with MoveNext, yielding each inner value, so
		// this coroutine waits for the REST call to finish.
		IEnumerator step = ServerUtil.RESTCall("PromoteUnit", param, response);
		while (step.MoveNext())
		{
			yield return step.Current;
		}

        // User data is refreshed before the response is checked, so the refresh runs on both
        // success and failure.
        step = BaseLobbyMode.instance.UpdateUserData(false);
        while (step.MoveNext())
        {
            yield return step.Current;
        }

		// A failed call shows the error with its code; dismissing the message closes InitPrefab
		// and loads scene 0.
		if(response.IsFailed == true)
		{

			string msg = Caption.Get(
				"error_WithCode", 
				new string[] { response.Result });
			BaseLobbyMode.instance.CloseConnectingPage();
			
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),
				msg, 
				(GameObject msgObj) => {
					InitPrefab.Close();
					Application.LoadLevel(0);
			});
			
			yield break;
		}
		
		// A completed call whose result is not "ok" shows the result string as a caption key and
		// leaves the page open.
		if(response.Result.Equals("ok") == false)
		{
			string errorMsg = Caption.Get(response.Result);
			BaseLobbyMode.instance.CloseConnectingPage();
			
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),
				Caption.Get(response.Result), 
				null);
			yield break;
		}

        // On success the unit page and this page close and the UI moves to the back-to-team URL.
        // The success message is shown after the connecting page is hidden.
        nonParamFunc clearFunc = delegate()
        {
            Root.Close();
            OnClose();
            UIFrameManager.GoURL(Root.BackTeamButton.goURL);
            BaseLobbyMode.instance.CloseConnectingPage();
			
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Transfer"),
				Caption.Get("Transfer_Success"),
				null);
        };

        clearFunc();
        CoroutineHub.GetInstance().StartCoroutine(BaseLobbyMode.instance.RunEvent());
    }
	
	
    /// <summary>
    /// Toggles between the before and after cards by reading UnitAfter's active state. With both
    /// active after SetupUnitInfo, the first call shows only the before card. Without promotion
    /// data only the before card is ever shown.
    /// </summary>
    public void SwitchUnitInfo ()
    {
		ButtonSFX.ins.Open();
		
        if (hasPromotionData == false)
        {
            UnitBefore.SetActive (true);
            UnitAfter.SetActive (false);
            return;
        }
        bool showBefore = UnitAfter.activeInHierarchy;
        UnitBefore.SetActive(showBefore);
        UnitAfter.SetActive(!showBefore);
    }
	
	public void SwitchUnitStatus()
	{
        ButtonSFX.ins.Ok();
		
		// Both cards are switched using the before card's current state, so they always show the
		// same panel.
		bool beforeStatus = BeforeUnitsCard.StatusAbility.activeInHierarchy;
		BeforeUnitsCard.SwitchStatus(beforeStatus);
		AfterUnitsCard.SwitchStatus(beforeStatus);
	}
}
