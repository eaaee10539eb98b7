/*
 * Shows the results of a gacha draw as a grid of cards taken from a reusable pool. Setup builds or
 * grows the pool to fit the draw, then fills one card per result; for units it also works out a
 * limit count from what the player already owned plus any repeats in the same draw. When the page
 * opens, a coroutine shows the filled cards over several frames and lays out the grid and scroll
 * view while the connecting page is displayed. On close, cards beyond the base size are destroyed.
 * OnOpen and OnClose both read the pool, so Setup must run before the page opens.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;


public class GachaResultPage : UIFramePage {
    public UILabel titleLabel;

    public UIScrollView theScroll;
    public UIGrid theGrid;
    public GameObject resultObject;

    private List<GachaResultCard> resultUnits;
    /// <summary>
    /// Base pool size. Any cards created above this count for a large draw are destroyed again in
    /// OnClose.
    /// </summary>
    private int defaultSize = 10;    
    public override void OnOpen(string[] param){
        OpenList();
        base.OnOpen(param);
    }
	public override void OnClose(){
        // Shrinks the pool back to defaultSize, so only the ten base cards survive between
        // openings.
        if(resultUnits.Count > defaultSize)
        {
            for(var loop = defaultSize; loop < resultUnits.Count; loop++)
            {
                Destroy(resultUnits[loop].gameObject);
            }
            resultUnits.RemoveRange(defaultSize, (resultUnits.Count - defaultSize));
        }
		base.OnClose();
	}
    public void ClosePage() {
        ButtonSFX.ins.Close();
        // When the gacha page is still open, its wheel model is shown again before this page
        // closes.
        if (BaseLobbyMode.instance.IsGachaPageOpen()) {
            GachaContentPage gachaPage = BaseLobbyMode.instance.GetGachaPage();
            gachaPage.gachaShowWheel.OpenModel();
        }
        UIFrameManager.CloseURL(URL);
    }
    public void Setup(List<LotteryResponseData> inputResult, List<UnitObject> oldUnits, List<UnitLibraryObj> oldLibrary, bool isOpenResult = true, bool isUseItem = false) 
    {
        UIGachaWeaponPanel.Close();
        BaseLobbyMode.instance.isShowSkipResult = isOpenResult;
        BaseLobbyMode.instance.SetTriggerSkip(false);
        InitialCards(inputResult.Count);
        // Running limit count for each unit id within this draw, so a unit drawn more than once
        // gets a higher count on each later card.
        Dictionary<int, int> unitList = new Dictionary<int, int>();

        for (var loop = 0; loop < inputResult.Count; loop++)
        {
            ObjectType type = (ObjectType)inputResult[loop].type;
            if(type == ObjectType.Unit)
            {
                int itemID = inputResult[loop].id;
                var cardLimit = 0;
                // The card is marked new when the unit id is not in the old library.
                bool sendToGalleryList = !oldLibrary.Exists(x => x.id == itemID);

                bool isFull = false;
                var unit = oldUnits.Find(x => x.id == itemID);

                // The first copy of a unit starts from its old limit when an item was used, or old
                // limit plus one otherwise. A unit the player did not own starts at 0. For
                // example, an owned unit with limit 2 and no item used gives 3 on the first copy
                // and 4 on the second.
                if (!unitList.ContainsKey(itemID))
                {
                    if(unit != null)
                    {
                        if(isUseItem)
                        {
                            unitList.Add(itemID, unit.limit);
                        }
                        else
                        {
                            unitList.Add(itemID, unit.limit + 1);
                        }
                    }
                    else
                    {
                        unitList.Add(itemID, 0);
                    }
                }
                else
                {
                    unitList[itemID]++;
                }

                // The count is capped at 6. A count of 6 shows limit 6 and is not full, while a
                // count of 7 or more shows limit 6 and is marked full.
                if ((unitList[itemID] - 1) >= 6)
                {
                    isFull = true;
                    cardLimit = 6;
                }
                else
                {
                    isFull = false;
                    cardLimit = unitList[itemID];
                }
  
                if(loop < resultUnits.Count)
                {
                    resultUnits[loop].id = itemID;
                    resultUnits[loop].type = type;
                    resultUnits[loop].limit = cardLimit;
                    resultUnits[loop].isNew = sendToGalleryList;
                    resultUnits[loop].isFull = isFull;
                }
            } else if(type == ObjectType.Skill || type == ObjectType.Item){
                resultUnits[loop].id = inputResult[loop].id;
                resultUnits[loop].type = type;
                resultUnits[loop].amount = inputResult[loop].amount;
            }
            else if (type == ObjectType.Weapon) {
                resultUnits[loop].id = inputResult[loop].id;
                resultUnits[loop].type = type;
                resultUnits[loop].amount = inputResult[loop].amount;
                // Weapons also carry the response's otherResult value as their UUID.
                resultUnits[loop].weaponUUID = inputResult[loop].otherResult;
            }
        }
    }
    private void InitialCards(int size)
    {
        // On the first call, the pool is created with defaultSize cards.
        if(resultUnits == null)
        {
            resultUnits = new List<GachaResultCard>();
            for(var loop = 0; loop < defaultSize; loop++)
            {
                CreateResultPrefab();
            }
        }

        // The pool grows only when the draw is larger than both defaultSize and the current card
        // count.
        if(size > defaultSize)
        {
            if(resultUnits.Count < size)
            {
                int remaining = (size - resultUnits.Count);
                for (var loop = 0; loop < remaining; loop++)
                {
                    CreateResultPrefab();
                }
            }
        }

        // Hides every card and sets its id to -1. openList shows only the cards whose id Setup
        // later overwrote.
        for(var loop = 0; loop < resultUnits.Count; loop++)
        {
            resultUnits[loop].gameObject.SetActive(false);
            resultUnits[loop].id = -1;
        }
    }
    private void CreateResultPrefab()
    {
        // The new card is parented to the grid and its local transform is reset. An instance
        // without a GachaResultCard stays in the grid but is not added to the pool.
        GameObject obj = Instantiate(resultObject) as GameObject;
        theGrid.AddChild(obj.transform, false);
        MiscUtilities.ResetLocalTransformation(obj.transform);

        GachaResultCard card = obj.GetComponent<GachaResultCard>();
        if(card != null)
        {
            resultUnits.Add(card);
        }
        
    }
    private void OpenList()
    {
        titleLabel.text = Caption.Get("skip_gacha_title");

        CoroutineHub.GetInstance().StartCoroutine(openList());
    }
    private IEnumerator openList() {
        BaseLobbyMode.instance.OpenConnectingPage();

        theScroll.ResetPosition();
        for (int i = 0; i < resultUnits.Count; i++)
        {
            if(resultUnits[i].id == -1)
            {
                resultUnits[i].gameObject.SetActive(false);
            }
            else
            {
                resultUnits[i].gameObject.SetActive(true);
                // Waits one frame after activating cards at indices 0, 10, 20 and so on, which
                // spreads the activation over several frames.
                if(i % 10 == 0)
                {
                    yield return null;
                }
            }
        }

        yield return null;

        // The grid is repositioned one frame after activation, and the scroll view is reset one
        // frame after that.
        theGrid.repositionNow = true;

        yield return null;

        theScroll.ResetPosition();

        yield return null;

        // Each grid child is hidden and then shown again. At every fifth index, the card stays
        // hidden for one frame before it is shown.
        List<Transform> allChildren = theGrid.GetChildList();
        for (int i = 0; i < allChildren.Count; i++)
        {
            GachaResultCard grCard = allChildren[i].GetComponent<GachaResultCard>();
            if (grCard == null)
                continue;

            grCard.gameObject.SetActive(false);

            if(i % 5 == 0)
            {
                yield return null;
            }

            
            grCard.gameObject.SetActive(true);
        }

        // Closes the connecting page that was opened at the start of this coroutine.
        BaseLobbyMode.instance.CloseConnectingPage();
    }
}
