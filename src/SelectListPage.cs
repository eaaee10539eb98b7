/*
 * Lists the player's units in a recycled scroll grid so they can be picked, either one at a time
 * for team editing or several at once for dismissing, locking or item use. Which mode applies is
 * read from substrings of the page URL. Opening resets the selection, seeds the rarity and element
 * filters, then starts a coroutine that ends in SortUnit; SortUnit sorts and filters the IDs into
 * units and fills up to 40 card objects. As the grid scrolls, OnRecycleItemChange refills those
 * cards. selectUnits is the shared selection read by the dismiss, lock, limit-break and team-slot
 * paths.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class SelectListPage : UIFramePage {
	public GameObject CardPrefab;
	public UIRecycleScrollView TheScroll;
	public UIRecycleGrid TheGrid = null;
	public SwitchContentPage RightPage;
	public UnitsCard LightTargetCard=null;
	
	/// <summary>
	/// When true, tapping a card toggles it in selectUnits through SelectUnitIDs; when false,
	/// InitialListCard gives each card cardBehavior as its button controller instead.
	/// </summary>
	[SerializeField] 	public bool multipleChecked;
	/// <summary>
	/// IDs currently chosen. Open recreates it; clearList, clearSelect and a finished dismissal
	/// empty it.
	/// </summary>
	public List<int> selectUnits;
	private List<UnitsCard> listCard;
	private List<ItemCard> itemCards;
	public ButtonController cardBehavior = null;
	public ButtonController backButton = null;
	public ButtonController UnitRemoveButton = null;
	public UIScrollView TeammateScroll = null;
	public UIGrid TeammateGrid = null;
	
	public UIScrollView ItemScroll = null;
	public UIGrid ItemGrid = null;
	public GameObject itemCardPrefab = null;
	
	/// <summary>
	/// Unit that SortUnit leaves out of the list. SetSwitchTarget sets it together with teamIdx,
	/// the team slot that SelectUnit(int) edits.
	/// </summary>
	[SerializeField] public int originUnitID = -1;
	public int teamIdx = 0;
	public int itemID = -1;
	
	private EditTeamPage editTeamParent = null;
	
	public ButtonController sortBtn;
	public ButtonController filterBtn;
	public UILabel sortKeyLabel;
	
	/// <summary>
	/// Static, so every instance shares one list; SortUnit rewrites it with the shown IDs in
	/// display order.
	/// </summary>
	public static List<int> sortedUnitID = null;
	
	/// <summary>
	/// Open sets these three flags from the URL, and each card is told to show or hide the matching
	/// element; bCheckSell blocks SelectUnitIDs while a dismissal confirmation is open.
	/// </summary>
	private bool showLocker = false;
	private bool showKP = false;
	private bool showLimit = false;
	private bool bCheckSell = false;
	
	/// <summary>
	/// Predicate on a unit ID; when set, units for which it returns false are skipped.
	/// </summary>
	public delegate bool Filter(int unitID);
	public Filter FilteUnits=null;
	
	/// <summary>
	/// units backs the grid and is rebuilt by SortUnit; rares and elems stay null until Open seeds
	/// them, so later filter choices survive reopening.
	/// </summary>
	private List<int> units = null;
	private List<int> rares = null;
	private List<int> elems = null;
	private bool noShowMaxLv = false;
	[SerializeField] private FilterBtnState fbState;
	
	/// <summary>
	/// isAddingCard stops AddCardsCoroutine from running twice at once; needRefreshTeammate is
	/// raised by SelectUnit(int) and consumed once by CheckNeedRefreshTeammate.
	/// </summary>
	private bool isAddingCard = false;
	private bool needRefreshTeammate = false;
	
	void Start()
	{
		InitialSortKey();
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Falls back to "Seniority" only when no key is set yet, refreshing the caption and label to
	/// match; a key chosen earlier is kept.
	/// </summary>
	void InitialSortKey()
	{
		if( string.IsNullOrEmpty(sortingKey) )
		{
			sortingKey = "Seniority";
			RefreshSortCap();
			
			if( sortKeyLabel != null )
			{
				sortKeyLabel.text = sortCap;
			}
		}
	}

	/// <summary>
	/// The lists must exist before PreOpen, which clears listCard; editTeamParent is the
	/// EditTeamPage component on the page the back button leads to.
	/// </summary>
	public void Open(){
		selectUnits = new List<int>();

		if (RightPage != null)
		{
			UIFrameManager.GoURL(RightPage.URL+"team/");
		}
		
		if( sortedUnitID == null )
		{
			sortedUnitID = new List<int>();
		}
		
		if( listCard == null )
		{
			listCard = new List<UnitsCard>();
		}
			
		if( backButton != null)
		{
			UIFramePage sp = UIFrameManager.GetPageFromURL(backButton.goURL);
			
			editTeamParent = sp.GetComponent<EditTeamPage>();
		}
		
		// A URL may match none of these, leaving a plain team-selection list.
		showLocker = URL.Contains("/lockedunitspage");
		showKP = URL.Contains("/dismissunitpage");
		showLimit = URL.Contains("/usekeypage");

		// Seeded only on the first open, with rarities 1 to 5 and every Unit.Element value;
		// fbState gets the full counts so it can later tell whether a filter narrows them.
		if (rares == null)
		{
			rares = new List<int>{1, 2, 3, 4, 5};
			if (fbState != null)
			fbState.SetInitRareCount(rares.Count);
		}
		if(elems == null)
		{
			elems = new List<int>();
			var values = Enum.GetValues(typeof(Unit.Element));
			for (int i = 0; i < values.Length; i++)
			{
				int e = (int)values.GetValue(i);
				elems.Add(e);
			}
            if (fbState != null)
                fbState.SetInitTypeCount(elems.Count);
		}
			
		PreOpen();
	}
	
	/// <summary>
	/// Rebuilds the unit list; the item strip is built only in the /usekeypage mode.
	/// </summary>
	public void PreOpen(){
		listCard.Clear();

		CoroutineHub.GetInstance().StopCoroutine("AddCardsCoroutine");
		CoroutineHub.GetInstance().StartCoroutine(AddCardsCoroutine(null, true));
		if( showLimit ){
			CoroutineHub.GetInstance().StopCoroutine("ShowItemList");
			CoroutineHub.GetInstance().StartCoroutine(ShowItemList());
		}
	}
	
	/// <summary>
	/// Open runs before the base handler so the page state is ready when the base opening logic
	/// runs.
	/// </summary>
	public override void OnOpen(string[] param){
		Open ();
		base.OnOpen(param);
	}
	
	/// <summary>
	/// Drops the highlighted card and the selection and destroys any item cards before base
	/// closing.
	/// </summary>
	public override void OnClose()
	{
		if(RightPage != null)
		{
			UIFrameManager.CloseURL(RightPage.URL);
		}
		LightTargetCard = null;
		clearList();
		base.OnClose();
	}	
	
	/// <summary>
	/// Returns at once if a run is in progress. Otherwise it shows the connecting page, gathers IDs
	/// that pass FilteUnits and yields a frame after every 40 (for 100 units, after the 40th and
	/// 80th). It waits one more frame, then SortUnit builds the grid.
	/// </summary>
	IEnumerator AddCardsCoroutine(List<int> list = null, bool sorted = false )
	{
		if( isAddingCard )
		{
			Debug.LogWarning("!!!!!!!!!!!!!!!!!");
			yield break;
		}
		isAddingCard = true;
		
		BaseLobbyMode.instance.OpenConnectingPage();
		
		if( list == null )
		{
			list = new List<int>();
			int waitCount = 0;
			
			foreach(UnitObject uo in ClientData.instance.UserData.units )
			{
				if( FilteUnits != null && !FilteUnits(uo.id))
					continue;
				
				list.Add(uo.id);
				
				waitCount++;
				if( waitCount % 40 == 0 )
				{
					yield return null;
				}
			}
		}

		yield return null;
		SortUnit();
		
		isAddingCard = false;
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	/// <summary>
	/// Grid callback when a recycled card is moved to index. It returns false past the end of units
	/// so the grid knows there is no data there; otherwise it redraws the card like SortUnit does,
	/// but with setOnlyHead's second argument false.
	/// </summary>
	private bool OnRecycleItemChange(int index, UIRecycleScrollViewItem item )
	{
		int unitCount = units.Count;
		if(index < unitCount)
		{
			item.gameObject.SetActive(true);
			UnitsCard uc = item.GetComponent<UnitsCard>();
			if( uc == null )
			{
				Debug.LogWarning("!!!!!");
			}
            
			InitialListCard(uc);
			uc.setOnlyHead(units[index], false, false, false);
			uc.ShowLocked(showLocker);
			uc.OpenKPLabel(showKP);
			uc.OpenLimit(showLimit);
			
			List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);
			// The leader badge needs the unit to be both the user's leader and first in the team
			// list; other team members get "friend".
			if(ClientData.instance.UserData.GetLeader().id == units[index] && teamList[0] == units[index])
			{
				uc.OpenIdentitySprite(true, "leader");
			}else if( teamList.Contains(units[index]) )
			{
				uc.OpenIdentitySprite(true, "friend");
			}else
			{
				uc.OpenIdentitySprite(false, string.Empty);
			}
			
			 
			if( selectUnits.Contains(units[index]) )
			{
				uc.SelectCard(true);
			}else
			{
				uc.SelectCard(false);
			}
			
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Returns, in order and keeping duplicates, the IDs in idList that have no entry with that
    /// unitID in BaseLobbyMode.instance.unitCards.
    /// </summary>
    public static List<int> CheckNeedCreate(List<int> idList)
    {
        List<int> needlist = new List<int>();
        for (int i = 0; i < idList.Count; i++)
        {
            if (!BaseLobbyMode.instance.unitCards.Exists(x => x.unitID == idList[i]))
            {
                needlist.Add(idList[i]);
            }
        }
        return needlist;
    }
	
	void InitialListCard(UnitsCard uc)
	{
		UnitsCard UC = CardPrefab.GetComponent<UnitsCard>();
		// The card's parent is the prefab card's parent when one is set, otherwise this page.
		uc.parent = UC != null && UC.parent != null ? UC.parent : this;

		uc.isMultiChose = multipleChecked;
		if (!multipleChecked)
		{
			uc.btnController = cardBehavior;
		}
	}

	private void ResetScrollView()
	{
		if( TheScroll != null )
		{
			TheScroll.ResetPosition();
		}
	}

	/// <summary>
	/// Adds one icon card for each item ID 19, 20 and 21 under ItemGrid. If a card lacks ItemCard
	/// it stops there, and the cards already added stay.
	/// </summary>
	IEnumerator ShowItemList()
	{
		if( ItemScroll == null || ItemGrid == null )
			yield break;
		
		if( itemCards == null )
		{
			itemCards = new List<ItemCard>();
		}
		
		ItemScroll.ResetPosition();
		
		for( int i = 19; i <= 21; i++)
		{
			GameObject card = Instantiate(itemCardPrefab) as GameObject;
			ItemCard itemCard = card.GetComponent<ItemCard>();
			if( itemCard == null )
			{
				Debug.LogWarning("!!!????");
				yield break;
			}
			itemCard.Setup(i, StuffCardType.OnlyIcon);
			itemCards.Add(itemCard);
			ItemGrid.AddChild(card.transform, false);

			MiscUtilities.ResetLocalTransformation(card.transform);
			card.SetActive(true);
		}
		ItemGrid.repositionNow = true;
		
		ItemScroll.ResetPosition();
	}

	/// <summary>
	/// Resetting isAddingCard here lets the next open rebuild even if a previous load was
	/// interrupted.
	/// </summary>
	public void clearList(){
		selectUnits.Clear();
		isAddingCard = false;

		if( itemCards != null )
		{
			foreach(ItemCard ic in itemCards)
			{
				Destroy (ic.gameObject);
			}
			itemCards.Clear();
		}
	}
	
	public void SetSwitchTarget(int targetID, int targetTeamIdx)
	{
		originUnitID = targetID;
		teamIdx = targetTeamIdx;
	}
	
	/// <summary>
	/// Toggles the card in selectUnits, but only in multi-select mode and not while a dismissal is
	/// being confirmed.
	/// </summary>
	public void SelectUnitIDs(UnitsCard target)
	{
		if( bCheckSell )
			return;
		
		ButtonSFX.ins.Ok();
		
		if( target == null )
		{
			Debug.LogError("card miss.");
			return;
		}
		
		if( !multipleChecked )
		{
			Debug.LogWarning("not multiple checked");
			return;
		}
		
		if( selectUnits.Exists( x => x == target.unitID ) )
		{
			target.SelectCard(false);
			selectUnits.Remove(target.unitID);
		}else
		{
			target.SelectCard(true);
			selectUnits.Add(target.unitID);
		}
	}
	
	public void SelectRaidUnit(UnitsCard target)
	{
	}
	
	/// <summary>
	/// Sums GetKP over the selected units and skips IDs no longer owned; units with KP 5 and 3 give
	/// 8.
	/// </summary>
	private int GetSelectKP()
	{
		int ret = 0;
		foreach(int unitCard in selectUnits)
		{
			UnitObject uo = ClientData.instance.UserData.units.Find( (UnitObject u)=> unitCard == u.id );
			
			if( uo == null )
				continue;
			
			ret += uo.GetKP();
		}
		
		return ret;
	}
	
	/// <summary>
	/// Refuses when the total KP is below 1. Otherwise it raises bCheckSell and opens the first of
	/// two confirmations; cancelling either one clears the flag through CancelNoSell.
	/// </summary>
	public void DismissAll()
	{
		if( GetSelectKP() < 1 )
		{
			ButtonSFX.ins.Cancel();
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),
				Caption.Get("DismissUnit") + Caption.Get("error_NumCantBeZero"),
				null);
			return;
		}
		
		bCheckSell = true;
		ButtonSFX.ins.Ok();
		BaseLobbyMode.instance.OpenMsg(
			LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissCaption") + "\n" + Caption.Get("TeamDismissReward", GetSelectKP().ToString(), "KP"),
			AcceptDismiss,
			CancelNoSell);
	}
	
	void AcceptDismiss(GameObject o)
	{
		StopCoroutine("AcceptingDismiss");
		StartCoroutine("AcceptingDismiss");
	}
	
	/// <summary>
	/// Waits 0.3 seconds before opening the second confirmation; accepting it starts Dismissing.
	/// </summary>
	IEnumerator AcceptingDismiss()
	{
		yield return new WaitForSeconds(0.3f);
		BaseLobbyMode.instance.OpenMsg(
			LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissDoubleCaption") + "\n" + Caption.Get("TeamDismissReward", GetSelectKP().ToString(), "KP"),
			delegate(GameObject go){
				StopCoroutine("Dismissing");
				StartCoroutine("Dismissing");
			},
			CancelNoSell);
	}
	
	/// <summary>
	/// Steps the server call and the user-data refresh inline, so the refresh sees the result of
	/// the dismissal. Afterwards it unblocks selection and rebuilds the list through PreOpen.
	/// </summary>
	IEnumerator Dismissing()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		List<int> unitIDArr = new List<int>();
		foreach(int unit in selectUnits)
		{
			unitIDArr.Add(unit);
		}
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		ServerResponseObject response = new ServerResponseObject();
		param.Add("unitIDArr", unitIDArr);
		IEnumerator e = ServerUtil.RESTCall("DismissUnits",param, response);
		while( e.MoveNext() ) yield return e.Current;
		
		e = BaseLobbyMode.instance.UpdateUserData(false);
		while( e.MoveNext() ) yield return e.Current;
		
		BaseLobbyMode.instance.RefreshTeammates();
		
		selectUnits.Clear();
		bCheckSell = false;
		
		BaseLobbyMode.instance.CloseConnectingPage();
		PreOpen();
	}

	public void CancelNoSell(GameObject o)
	{
		bCheckSell = false;
	}

	void SortUnit()
	{
		InitialSortKey();
		
		RefreshSortCap();
		if (sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }
        // Sorting uses sortingKey and FilteUnits; the rarity, element and max-level filters are
        // applied to that result.
        units = ClientData.instance.SortUnit(sortingKey, FilteUnits, true, EditKnightTeamPage.editMode.GVE);
        units = ClientData.instance.FilterUnits(units, rares, elems, noShowMaxLv);
		sortedUnitID.Clear();
		
		// Each RemoveAt is followed by i-- so the element that shifted into slot i is checked
		// next. Dismiss mode drops units that can't be dismissed or are locked, locked-units mode
		// drops units that can't be dismissed, and use-key mode drops units failing FilteUnits.
		for(int i = 0; i < units.Count; i++)
		{
			if( units[i] == originUnitID )
			{
				units.RemoveAt(i);
				i--;
				continue;
			}
			
			UnitObject uo = ClientData.instance.UserData.GetUnitObjByID(units[i]);

			if( URL.Contains("/dismissunitpage"))
			{
				if( !UnitDataObject.CanDismiss(units[i]) || uo.locked )
				{
					units.RemoveAt(i);
					i--;
					continue;
				}
			}
			if( URL.Contains("/lockedunitspage") && !UnitDataObject.CanDismiss(units[i]) )
			{
				units.RemoveAt(i);
				i--;
				continue;
			}else if( URL.Contains("/usekeypage") && FilteUnits != null && !FilteUnits(uo.id) )
			{
				units.RemoveAt(i);
				i--;
				continue;
			}
				
			sortedUnitID.Add(units[i]);
		}
		List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);	

		int itemCount = units.Count;
		// The grid is told the full count so its scroll extent covers every unit, though at most
		// 40 card objects exist.
		TheGrid.AllItemCount = itemCount;
		TheGrid.Reposition();
		
		List<UIRecycleScrollViewItem> children = TheGrid.GetChildList(true);
		TheScroll.movement = UIScrollView.Movement.Vertical;
		for( int i = 0; i < children.Count; i++)
		{
			children[i].gameObject.SetActive(false);
		}
			
		for(int i = 0; i < itemCount; i++)
		{
			GameObject card = null;
			// Creates cards while fewer than 40 exist, reuses existing ones, and stops otherwise.
			// With 100 units and no cards, cards 0 to 39 are created and the loop breaks at i =
			// 40; the recycle callback covers the rest.
			if( children.Count < 40 && i >= children.Count )
			{
				GameObject prefab = Resources.Load("UI/Prefab/NewUI/UnitCard") as GameObject;
				card = Instantiate(prefab) as GameObject;
			
				InitialCardSet(CardPrefab, card);

				TheGrid.AddChild(card.transform);
				card.SetActive(true);
				MiscUtilities.ResetLocalTransformation(card.transform);
				TheGrid.Reposition();
				children = TheGrid.GetChildList(false);
			}else if(i < children.Count )
			{
				card = children[i].gameObject;
				card.SetActive(true);
				MiscUtilities.ResetLocalTransformation(card.transform);
			}else
			{
				break;
			}
			
			// The card is hidden while it is set up. Its name is the zero-padded index, so 7
			// becomes "000007" and name order matches list order.
			card.SetActive(false);
			string sortIndex = string.Format("{0:000000}", i);
			card.name = sortIndex;

			UnitsCard uc = card.GetComponent<UnitsCard>();
			if( uc == null )
			{
				Debug.LogWarning("!!!!!");
			}
            
			InitialListCard(uc);
			uc.setOnlyHead(units[i], true, false, false);
			uc.ShowLocked(showLocker);
			uc.OpenKPLabel(showKP);
			uc.OpenLimit(showLimit);
				

			if(ClientData.instance.UserData.GetLeader().id == units[i] && teamList[0] == units[i])
			{
				uc.OpenIdentitySprite(true, "leader");
			}else if( teamList.Contains(units[i]) )
			{
				uc.OpenIdentitySprite(true, "friend");
			}else
			{
				uc.OpenIdentitySprite(false, string.Empty);
			}

			if( selectUnits.Contains(units[i]) )
			{
				uc.SelectCard(true);
			}else
			{
				uc.SelectCard(false);
			}
			
			card.SetActive(true);
		}

		// The callback is registered after the first fill so scrolling redraws reused cards from
		// units.
		TheGrid.onDragChangeItem = OnRecycleItemChange;
		TheGrid.Reposition();
		if( TheScroll != null )
		{
			TheScroll.ResetPosition();
		}
	}
	
	/// <summary>
	/// Waits for the end of the frame plus 0.1 seconds before resetting the scroll position.
	/// </summary>
	IEnumerator ResetUnitCardScroll()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.1f);
		if( TheScroll != null )
		{
			TheScroll.ResetPosition();
		}
	}
	
	/// <summary>
	/// Lower results sort earlier. For Seniority, a unit at index 2 outside the team goes 2, 3,
	/// 999996 and returns 3. In the team, 999999 is added, giving -999996, so team members come
	/// first. For other keys a property v returns 999999-(v+1), so higher values come first. The
	/// remove card and units that can't be found return 999999 and 0 respectively.
	/// </summary>
	int GetSortIndex(int unitID)
	{
		InitialSortKey();
		
		List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);
		
		UserDataObject userData = ClientData.instance.UserData;
		
		int value = -1;
		if( unitID == UnitCard.REMOVE_CARD_ID )
		{
			value = 999999;
		}else
		{
			if( sortingKey.Equals("Seniority"))
			{
				value = userData.units.FindIndex(uo=>uo.id == unitID);
			}else if(sortingKey.Equals("ID"))
			{
				value = unitID;
			}else
			{
				UnitObject uo = userData.GetUnitObjByID(unitID);
				
				if( uo == null )
				{
					Debug.LogWarning(unitID.ToString() + " !!!!!!!");
					return 999999;
				}
				
				value = uo.GetPropertyByStr(sortingKey);
			}
			
			value++;
			
			if( sortingKey == "UnitElem" || sortingKey == "Seniority" || sortingKey == "ID")
			{
				value = 999999 - value;
			}
			
			if( teamList.Contains(unitID) )
			{
				value = 999999 + value;
			}
		}
		
		return 999999 - value;
	}
	
	/// <summary>
	/// Gives result the reference's collider size and center, with a kinematic, gravity-free
	/// rigidbody, plus its button target and location. The unit sprite's panel depth is copied too.
	/// Each part is added only when missing, and only if the reference has it.
	/// </summary>
	public static GameObject InitialCardSet(GameObject refGO, GameObject result)
	{
		BoxCollider refBoxCollider = refGO.GetComponent<BoxCollider>();
		if (refBoxCollider != null)
		{
			BoxCollider boxCollider = result.GetComponent<BoxCollider>();
			if (boxCollider == null)
			{
				boxCollider = result.AddComponent<BoxCollider>();
			}

			boxCollider.size = refBoxCollider.size;
			boxCollider.center = refBoxCollider.center;

			Rigidbody rigidbody = result.GetComponent<Rigidbody>();
			if (rigidbody == null)
			{
				rigidbody = result.AddComponent<Rigidbody>();
			}

			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
		}

		ButtonController refBtnController = refGO.GetComponent<ButtonController>();
		if (refBtnController != null)
		{
			ButtonController btnController = result.GetComponent<ButtonController>();
			if (btnController == null)
			{
				btnController = result.AddComponent<ButtonController>();
			}
			
			btnController.goURL = refBtnController.goURL;
			btnController.location = refBtnController.location;
		}

		UIPanel refUIpanel = refGO.GetComponent<UnitsCard>().unitSprite.GetComponent<UIPanel>();
		UIPanel uIpanel = result.GetComponent<UnitsCard>().unitSprite.GetComponent<UIPanel>();
		
		if (refUIpanel != null && uIpanel != null)
		{
			uIpanel.depth = refUIpanel.depth;
		}

		return result;
	}

	public void LockedAll()
	{
		LockUnits(true);
	}
	
	public void UnlockedAll()
	{
		LockUnits(false);
	}
	
	/// <summary>
	/// Runs the lobby's lock coroutine on the selection; when it finishes, clearSelect empties the
	/// selection and rebuilds the list.
	/// </summary>
	void LockUnits(bool locked)
	{
		StopCoroutine("lockedunits");
		StartCoroutine(BaseLobbyMode.instance.lockedunits(selectUnits, locked, ()=>{ 
			clearSelect(); 
		}));
	}
	
	public void clearSelect(){
		selectUnits.Clear();
		PreOpen();
	}
	
	/// <summary>
	/// Requires exactly one selected unit, then asks for confirmation naming that unit and the
	/// item.
	/// </summary>
	public void BreakUnitLimit()
	{
		if( selectUnits.Count != 1 ){
			BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("Warning"), Caption.Get("error_NoSelectUnit"), (GameObject go) => {
			});
			return;
		}
		int unitID = selectUnits[0];
		BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("Warning"), Caption.Get("ConfirmItemUseToUnitMsg", Caption.Get("unit_"+unitID), Caption.Get("Item_"+itemID)), (GameObject go) => {
			StartCoroutine(BreakingLimit() );
		}, (GameObject go) => {
		});
	}
	
	/// <summary>
	/// Uses one of itemID on the unit, goes back, and keeps the connecting page up for another 0.8
	/// seconds.
	/// </summary>
	private IEnumerator BreakingLimit()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		int selectUnit = selectUnits[0];
		int unitID;
		 
		unitID = selectUnit;
		IEnumerator e = BaseLobbyMode.instance.UseItem(itemID, 1, "use",unitID, -1, null, null);
		while(e.MoveNext()) yield return e.Current;
		
		backButton.OnIconClick();
		yield return new WaitForSeconds(0.8f);
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	public void RemoveFromTeam()
	{
		SelectUnit(UnitsCard.REMOVE_CARD_ID);
	}
	
	/// <summary>
	/// inTeamIdx matches either the same ID or a team unit with the same name (sameUnitDifRare). If
	/// the unit isn't in the team, the remove card removes slot teamIdx, a slot past the end
	/// appends the unit unless a unit of that name is already there, and otherwise the slot is
	/// replaced. If the unit is in another slot, the two slots are swapped. With team [10,20,30],
	/// teamIdx 0 and unit 30, the result is [30,20,10].
	/// </summary>
	public void SelectUnit(int unitID)
	{
		if( backButton == null )
			return;

		bool ret = false;
		List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);
		
		if( teamList == null )
			return;
		bool sameUnitDifRare = false;
		int inTeamIdx = -1;
		var unitData = ClientData.GetUnitData(unitID);
		if (unitData != null)
		inTeamIdx = teamList.FindIndex( i => {
			if(unitID == i) {
				sameUnitDifRare = false;
				return true;
			} else {
				var data = ClientData.GetUnitData(i);
				if (data == null || string.IsNullOrEmpty(data.name))
					return false;
				if(data.name.Equals(unitData.name))
				{
					sameUnitDifRare = true;
					return true;
				}
			}
			return false;
		});

		if( inTeamIdx < 0 )
		{
			if( unitID == UnitsCard.REMOVE_CARD_ID )
				ret = RemoveFromIdx(teamIdx);
			else if( teamIdx >= teamList.Count )	//隊伍直接不滿
			{
				string targetName = ClientData.GetUnitData(unitID).name;
				bool sameName = false;
				foreach(int unit in teamList)
				{
					if (ClientData.GetUnitData(unit).name.Equals(targetName))
					{
						sameName = true;
						break;
					}
				}
				
				if( !sameName )
				{
					teamList.Add(unitID);
					ret = true;
				}else
				{
					string shortTargetName = Caption.Get("unit_" + unitID);
					BaseLobbyMode.instance.OpenMsg(
						Caption.Get("Warning"),
						Caption.Get("error_UnitNameDuplicate", shortTargetName),
						null);
				}
			}else								//將原本該位置的卡片更新
			{
				teamList[teamIdx] = unitID;
				ret = true;
			}
		}
		else if (teamIdx != inTeamIdx)			//改變隊伍配置
		{
			if( teamIdx >= teamList.Count )		//當目前隊伍沒有滿時，從舊隊伍中移除
			{
				// The slot is past the end, so the unit is moved by appending and then removing
				// its old index; with [10,20], teamIdx 2 and unit 10, this gives [10,20,10] and
				// then [20,10].
				teamList.Add(sameUnitDifRare ? unitID : teamList[inTeamIdx]);
				ret = RemoveFromIdx(inTeamIdx);
			}else
			{
				if( sameUnitDifRare )
				{
					teamList[inTeamIdx] = unitID;
				}
				int tmpUnitID = teamList[teamIdx];
				teamList[teamIdx] = teamList[inTeamIdx];
				teamList[inTeamIdx] = tmpUnitID;
				ret = true;
			}
		}
		else if (inTeamIdx == teamIdx && sameUnitDifRare)
		{
			teamList[teamIdx] = unitID;
			ret = true;
		}

		// The flags are raised even when nothing changed; the page only navigates back when ret is
		// true.
		needRefreshTeammate = true;

		BaseLobbyMode.deployCommitTeammate = true;
		if( ret == true )
		{
			backButton.OnIconClick();
		}
	}
	
	/// <summary>
	/// One-shot: returns true once after a team edit, then resets.
	/// </summary>
	public bool CheckNeedRefreshTeammate()
	{
		if( needRefreshTeammate )
		{
			needRefreshTeammate = false;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Single-choice selection: it clears every card's highlight and the list, then marks only this
	/// card and forces its selector visible.
	/// </summary>
	public void SelectUnit(UnitsCard unitsCard)
	{
		Debug.Log("Select unit unitsCard");
		List<UIRecycleScrollViewItem> children = TheGrid.GetChildList(true);
		
		foreach(UIRecycleScrollViewItem item in children)
		{
			UnitsCard uc = item.gameObject.GetComponent<UnitsCard>();
			uc.SelectCard(false);
		}
		
		selectUnits.Clear();
		selectUnits.Add(unitsCard.unitID);
		unitsCard.SelectCard(true);
		if( !unitsCard.selector.gameObject.activeSelf )
		{
			unitsCard.selector.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Never empties the team: with one member it warns and returns false. An index out of range
	/// also returns false.
	/// </summary>
	public bool RemoveFromIdx(int idx)
	{
		List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);
		
		if( teamList == null || teamList.Count <= 0 )
			return false;
		
		if( teamList.Count == 1 )
		{
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Warning"),
				Caption.Get("TeamSizeCanNotBeZero"),
				null);
		}else if( idx >= 0 && idx < teamList.Count )
		{
			teamList.RemoveAt(idx);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Acts only if the sort button leads to the sorting page; SortUnit is passed as the callback
	/// that applies the chosen key.
	/// </summary>
	public void Sorting()
	{
		if( sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL) )
			return;
		
		BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SortUnit);
		sortBtn.OnIconClick();
	}
	
	/// <summary>
	/// Acts only if the filter button leads to the filter page; FilterUpdate receives the result.
	/// </summary>
	public void OpenFilterPage()
    {
        if (filterBtn == null || !filterBtn.goURL.Contains(BaseLobbyMode.filterPageURL))
            return;

        BaseLobbyMode.instance.OpenFilterPage(rares, elems, noShowMaxLv,false, FilterUpdate);
        filterBtn.OnIconClick();
    }
	
/// <summary>
/// Stores the new filter choices, lets fbState compare the counts with the initial ones, and
/// rebuilds the list.
/// </summary>
private void FilterUpdate(List<int> newRares, List<int> newValues, bool newNoShowLv, bool newNoShowNotHave)
{
	rares = newRares;
	elems = newValues;
	noShowMaxLv = newNoShowLv;
	
	FilterValue fv = new FilterValue();
	fv.rareCount = rares.Count;
	fv.typeCount = elems.Count;
	fv.notShowLv = noShowMaxLv;
	
	if (fbState != null)
	{
		fbState.CheckFiltering(fv);
	}
	
	SortUnit();
}
}
