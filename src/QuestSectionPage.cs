/*
 * Lists the quest groups that are open on one quest tab as section cards. openList runs as a
 * coroutine behind the connecting page. It filters groups through IsAvalibleQuest, loads each
 * group's banner from a disk cache or its URL, and then builds cards in either a plain UIGrid or a
 * recycling grid. In the recycling grid, OnRecycleItemChange refills items as they scroll. Two
 * client flags hide fully cleared or fully passed groups; toggling either one rebuilds the list,
 * and isLock ignores toggles while a build runs. Groups are walked from the last index down, so
 * later groups come first.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class QuestSectionPage : UIFramePage {
	public QuestPanel.QuestTab questTab;
	/// <summary>
	/// For the BRANCH tab this is rebuilt on each build from the ids of owned units below 5000. A
	/// branch group shows only if its groupId is one of these ids.
	/// </summary>
	public List<int> memberIds = new List<int>();
	public GameObject CardPrefab;
	public UIScrollView TheScrollView;
	public UIGrid TheGrid;
	
	
	public UIButton completeBtn;
	public UISprite completeCheckSprite;
	public UISprite passedCheckSprite;
	
	
	/// <summary>
	/// ClientFlag keys for the two filters. A stored 0 means the area is open and all groups show;
	/// 1 means the matching groups are hidden.
	/// </summary>
	public string visibleFlagKeyComplete;
	public string visibleFlagKeyPassed;
	
	public UILabel emptyQuestLabel;
	
	public WebViewPage webView;
	public UIPanel SharedPanel;
	
	[SerializeField]
	private UIRecycleScrollView recycleScrollView;
	[SerializeField]
	private UIRecycleGrid recycleGrid;
	
	/// <summary>
	/// Cards instantiated in plain-grid mode. clearList destroys them; recycle-grid items are not
	/// tracked here.
	/// </summary>
	private List<QuestSectionCard> SectionLists = new List<QuestSectionCard>();
	/// <summary>
	/// Filtered groups for the recycle grid, kept in the original group order; item k shows the
	/// entry at Count - 1 - k.
	/// </summary>
	private List<QuestGroupObject> avalibleQuestGroupList = new List<QuestGroupObject>();
	/// <summary>
	/// In-memory banner textures keyed by URL. They are kept across rebuilds, so each URL is loaded
	/// at most once while the page lives.
	/// </summary>
	private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
	
	// for cache
	private string cacheDir = string.Empty;
	/// <summary>
	/// The same cache folder as cacheDir, written as a file URL so that WWW can read it.
	/// </summary>
	private string cacheWWW = string.Empty;
    /// <summary>
    /// True from the start of openList until it finishes; while it is set, the filter toggles
    /// return without acting.
    /// </summary>
    private bool isLock = false;

    public bool isCompleteAreaOpen
    {
        get { return _isCompleteAreaOpen; }
        set { _isCompleteAreaOpen = value; }
    }
	/// <summary>
	/// Reads any flag value other than 0 as closed; the setter writes 0 for open and 1 for closed.
	/// </summary>
	private bool _isCompleteAreaOpen
    {
        get
        {
            int flagVal = ClientFlag.Get(visibleFlagKeyComplete);
            if (flagVal == 0) return true;
            else return false;
        }
        set
        {
            if (value)
                ClientFlag.Set(visibleFlagKeyComplete, 0);
            else
                ClientFlag.Set(visibleFlagKeyComplete, 1);
        }
    }

    public bool isPassedAreaOpen
    {
        get { return _isPassedAreaOpen; }
        set { _isPassedAreaOpen = value; }
    }
    private bool _isPassedAreaOpen
    {
        get
        {
            int flagVal = ClientFlag.Get(visibleFlagKeyPassed);
            if (flagVal == 0) return true;
            else return false;
        }
        set
        {
            if (value)
                ClientFlag.Set(visibleFlagKeyPassed, 0);
            else
                ClientFlag.Set(visibleFlagKeyPassed, 1);
        }
    }
  
	// Use this for initialization
	void Awake () {
		// Both cache paths point to a basebanner folder under persistent data. openList creates
		// the folder when there is at least one group.
		cacheDir = Application.persistentDataPath + "/basebanner/";
		cacheWWW = "file:///" + Application.persistentDataPath + "/basebanner/";
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public override void OnOpen(string[] param)
	{
		if(completeCheckSprite != null)
        {
            // The check mark shows when the area is closed, that is, while the filter is hiding
            // groups.
            completeCheckSprite.gameObject.SetActive(!isCompleteAreaOpen);
        }
		if(passedCheckSprite != null)
        {
            passedCheckSprite.gameObject.SetActive(!isPassedAreaOpen);
        }
		
		if(completeBtn != null)
		{
			EnableCompleteBtn();
		}
		OpenList();

		base.OnOpen(param);
	}
	
	public override void OnClose()
	{
		// Destroys the grid cards and empties the member and filtered lists, so the next open
		// builds from scratch.
		clearList();
		if(SharedPanel != null)
			SharedPanel.gameObject.SetActive(false);
		
		base.OnClose();
	}

	public void OpenList()
	{
		StartCoroutine(openList());
	}

    IEnumerator openList()
    {
        // The lock is taken before the first yield, and the yield lets the connecting page show
        // for a frame before work begins.
        isLock = true;
        BaseLobbyMode.instance.OpenConnectingPage();
        yield return null;


        if(SharedPanel != null)
			SharedPanel.gameObject.SetActive(true);
        
        clearList();
        if (questTab == QuestPanel.QuestTab.BRANCH && memberIds.Count == 0)
        {
            foreach (UnitObject uobj in ClientData.instance.UserData.units)
            {
                // Unit ids above 4999 are skipped, so they never unlock branch groups.
                if (uobj.id > 4999) continue;
                memberIds.Add(uobj.id);
            }
        }

        yield return null;//-- start -------------------------------------------------

        // Maps a group id, as a string, to the number of its stages cleared; the prerequisite test
        // reads it.
        Dictionary<string, int> questProgress = ClientData.instance.UserData.questProgress;

        if (TheScrollView != null)
            TheScrollView.ResetPosition();
        if (recycleScrollView != null)
            recycleScrollView.ResetPosition();

        // This is the last index, not the count. With a single group it is 0, and the loop below
        // still visits index 0.
        int lastIndex = QuestGroupObject.GetQuestGroups().Length - 1;

        if (lastIndex >= 0)
        {
            if (images == null)
                images = new Dictionary<string, Texture2D>();

            // for cache
            if (!System.IO.Directory.Exists(cacheDir))
            {
                System.IO.Directory.CreateDirectory(cacheDir);
            }
        }

        // The first pass loads every needed banner before any card exists, so the card passes
        // below find their textures in images.
        for (int i = lastIndex; i >= 0; i--)
        {
            QuestGroupObject qgo = QuestGroupObject.GetQuestGroups()[i];

            if (!IsAvalibleQuest(qgo, questTab, questProgress))
                continue;

            if (qgo.imgUrl == null || qgo.imgUrl == string.Empty)
                continue;

            bool needSave = true;   // for cache
            Texture2D tex;
            if (!images.TryGetValue(qgo.imgUrl, out tex))
            {
                WWW downloader;

                // Check cache exist
                if (System.IO.File.Exists(cacheDir + qgo.imgUrl.GetHashCode().ToString()))
                {
                    downloader = new WWW(cacheWWW + qgo.imgUrl.GetHashCode().ToString());
                    needSave = false;   // exist, no need to save
                }
                else
                {
                    downloader = new WWW(qgo.imgUrl);
                }
                
                // Suspends the coroutine until this download ends, so banners load one after
                // another.
                yield return downloader;
                // A failed download is only logged and is not stored, so the next build tries it
                // again.
                if (downloader.error == null)
                {
                    tex = downloader.texture;
                    images.Add(qgo.imgUrl, tex);

                    // save cache
                    if (needSave)
                    {
                        // Only banners fetched from their URL are written, which fills the disk
                        // cache for later opens.
                        System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.OpenWrite(cacheDir + qgo.imgUrl.GetHashCode().ToString()));
                         writer.Write(downloader.bytes);
                        writer.Flush();
                        writer.Close();
                    }
                }
                else
                {
                    Debug.LogWarning("Download Quest Img Failed! URL = " + qgo.imgUrl);
                }
            }
        }

		int openQuestCount = 0; 
        if(TheGrid != null)
        {
            for (int i = lastIndex; i >= 0; i--)
            {
                QuestGroupObject qgo = QuestGroupObject.GetQuestGroups()[i];

                if (!IsAvalibleQuest(qgo, questTab, questProgress))
                    continue;

                GameObject go = Instantiate(CardPrefab) as GameObject;
                TheGrid.AddChild(go.transform);
                MiscUtilities.ResetLocalTransformation(go.transform);

                QuestSectionCard sectioninfo = go.GetComponent<QuestSectionCard>();
                sectioninfo.SectionID = qgo.groupId;
                sectioninfo.theParent = this;

                Texture2D tex;
                if (qgo.imgUrl != null && qgo.imgUrl != string.Empty && images.TryGetValue(qgo.imgUrl, out tex))
                {
                    sectioninfo.mapTextureSource = tex;
                }

                SectionLists.Add(sectioninfo);
				openQuestCount ++;
                // Yields a frame whenever the group index is a multiple of 10, which spreads
                // instantiation over frames.
                if (i % 10 == 0) yield return null;
            }

            TheGrid.repositionNow = true;
        }
        else if (recycleGrid != null)
        {
            List<UIRecycleScrollViewItem> itemList = recycleGrid.GetChildList();

            List<QuestGroupObject> dataList = new List<QuestGroupObject>(QuestGroupObject.GetQuestGroups());

            // FindAll keeps the groups' original order; lastIndex now refers to this filtered
            // list.
            avalibleQuestGroupList = dataList.FindAll(qgo => IsAvalibleQuest(qgo, questTab, questProgress));
            lastIndex = avalibleQuestGroupList.Count - 1;
            recycleGrid.AllItemCount = lastIndex;
            recycleGrid.Reposition();
            recycleScrollView.ResetPosition();

            // Every existing item is hidden first and shown again only if it receives data below.
            for (int i = 0; i < itemList.Count; ++i)
            {
                itemList[i].gameObject.SetActive(false);
            }

            for (int i = lastIndex; i >= 0; --i)
            {
                GameObject go = null;
                // Existing items are reused in order first. New items are then created only while
                // there are 40 or fewer and no more than the last index, and leftover data waits
                // for drag recycling.
                if (lastIndex - i >= itemList.Count && itemList.Count <= 40 && itemList.Count <= lastIndex)
                {
                    go = Instantiate(CardPrefab) as GameObject;
                    recycleGrid.AddChild(go.transform);
                    go.AddComponent<UIRecycleScrollViewItem>();
                    MiscUtilities.ResetLocalTransformation(go.transform);
                    recycleGrid.Reposition();
                    itemList = recycleGrid.GetChildList();
                }
                else if (lastIndex - i < itemList.Count)
                {
                    // An existing item is reused when one exists at position lastIndex - i.
                    go = itemList[lastIndex - i].gameObject;
                }
                else
                {
                    break;
                }
                go.SetActive(true);
                // Item k shows group lastIndex - k, so with three groups item 0 shows group 2,
                // item 1 shows group 1 and item 2 shows group 0.
                var qgo = avalibleQuestGroupList[i];

                QuestSectionCard sectioninfo = go.GetComponent<QuestSectionCard>();
                sectioninfo.SectionID = qgo.groupId;
                sectioninfo.theParent = this;

                Texture2D tex;
                if (qgo.imgUrl != null && qgo.imgUrl != string.Empty && images.TryGetValue(qgo.imgUrl, out tex))
                {
                    sectioninfo.mapTextureSource = tex;
                }
				openQuestCount ++;
            }
            // Items that scroll into view later are filled by OnRecycleItemChange.
            recycleGrid.onDragChangeItem = OnRecycleItemChange;
        }

        if (emptyQuestLabel != null)
        {
            // The empty label shows when no card was filled in either mode.
            emptyQuestLabel.gameObject.SetActive(openQuestCount <= 0);
        }

        if (TheScrollView != null)
        {
            // Waits one frame so the grid's new layout is applied before the scroll position is
            // reset.
            yield return null;
            TheScrollView.ResetPosition();
        }
        if (recycleScrollView != null)
        {
            recycleScrollView.ResetPosition();
        }
        yield return null;//-- end -------------------------------------------------

        // Hides the connecting page and releases the lock, so the filter toggles work again.
        BaseLobbyMode.instance.CloseConnectingPage();
        isLock = false;
    }



    /// <summary>
    /// The tab filter runs first. For a category of none it falls back to id ranges: MAIN keeps ids
    /// up to 1999, BRANCH keeps 2000 to 2999, and IRREGULAR keeps 5000 and up inside its time
    /// window. GAIDEN and GUILD need their explicit category. The common checks that follow apply
    /// on every tab.
    /// </summary>
    private bool IsAvalibleQuest(QuestGroupObject qgo, QuestPanel.QuestTab questTab, Dictionary<string, int> questProgress)
    {
        switch (questTab)
        {
            case QuestPanel.QuestTab.MAIN:
                if (qgo.groupCategory == QuestGroupObject.QuestCategory.none)
                {
                    if (qgo.groupId > 1999)
                        return false;
                }
                else if (qgo.groupCategory != QuestGroupObject.QuestCategory.main)
                    return false;
                break;
            case QuestPanel.QuestTab.BRANCH:
                if (qgo.groupCategory == QuestGroupObject.QuestCategory.none)
                {
                    if (qgo.groupId < 2000 || qgo.groupId > 2999)
                        return false;
                }
                else if (qgo.groupCategory != QuestGroupObject.QuestCategory.branch)
                    return false;
                // The owned-unit test applies to every branch group, whether it matched by id
                // range or by explicit category.
                if (!memberIds.Contains(qgo.groupId))
                    return false;
                break;
            case QuestPanel.QuestTab.IRREGULAR:
                if (qgo.groupCategory == QuestGroupObject.QuestCategory.none)
                {
                    if (qgo.groupId < 5000 || !qgo.IsQuestTimeOK())
                        return false;
                }
                else if (qgo.groupCategory != QuestGroupObject.QuestCategory.irregular)
                    return false;
                break;
            case QuestPanel.QuestTab.GAIDEN:
                if (qgo.groupCategory != QuestGroupObject.QuestCategory.gaiden)
                    return false;
                break;
            case QuestPanel.QuestTab.GUILD:
                if (qgo.groupCategory != QuestGroupObject.QuestCategory.guild)
                    return false;
                break;
        }

        if (!qgo.IsQuestTimeOK())
        {
            return false;
        }

        // A groupCondition of 0 hides the group.
        if (qgo.groupCondition == 0)
        {
            return false;
        }

        if (qgo.BossTag)
        {
            return false;
        }

        // A group that has no stage data is never listed.
        QuestObject[] questSec = QuestObject.GetQuestObjects(qgo.groupId);
        if (questSec == null)
        {
            return false;
        }

        bool showup = true;
        // Each prerequisite group must have all its stages cleared. For example, a previous group
        // with 5 stages and progress 4 hides this one, and a prerequisite that has no stage data
        // hides it too.
        foreach (var prevID in qgo.prevQuests)
        {
            int progress = 0;
            if (questProgress != null && questProgress.ContainsKey(prevID.ToString()))
                progress = questProgress[prevID.ToString()];

            QuestObject[] theQuestSec = QuestObject.GetQuestObjects(prevID);
            if (theQuestSec == null || progress < theQuestSec.Length)
            {
                showup = false;
                break;
            }
        }
        if (!showup)
            return false;

        if (ClientData.instance.UserData.questComplete != null)
        {
            if (!isCompleteAreaOpen)
            {
                if (ClientData.instance.UserData.questComplete.ContainsKey(qgo.groupId.ToString()))
                {
                    int total_num = 0;
                    for (int j = 0; j < questSec.Length; ++j)
                    {
                        total_num += questSec[j].levels.Count;
                    }

                    // Element 0 holds the group's total of good results, compared with the level
                    // count summed over all stages. For example, 3 stages of 3 levels give 9, so a
                    // good_num of 9 hides the group while the complete area is closed.
                    int good_num = ClientData.instance.UserData.questComplete[qgo.groupId.ToString()][0];

                    if (good_num >= total_num)
                        return false;
                }
            }

            if (!isPassedAreaOpen)
            {
                if (ClientData.instance.UserData.questComplete.ContainsKey(qgo.groupId.ToString()))
                {
                    int complete_num = 0;
                    int[] array = ClientData.instance.UserData.questComplete[qgo.groupId.ToString()];
                    // Elements from index 1 on count the stages with a positive entry. For
                    // example, [7, 1, 0, 2] gives 2, which hides a 2-stage group while the passed
                    // area is closed.
                    for (int j = 1; j < array.Length; ++j)
                    {
                        if (array[j] > 0)
                        {
                            complete_num++;
                        }
                    }

                    if (complete_num >= questSec.Length)
                        return false;
                }
            }
        }

        return true;
    }

    private bool OnRecycleItemChange(int index, UIRecycleScrollViewItem item)
    {
        // This is the last index of the filtered list. An index past it returns false and leaves
        // the item unfilled.
        int itemCnt = avalibleQuestGroupList.Count - 1;
        if (index <= itemCnt)
        {
            item.gameObject.SetActive(true);

            // Uses the same reversed mapping as openList, so scrolling keeps the newest-first
            // order.
            int id = itemCnt - index;

            var qgo = avalibleQuestGroupList[id];

            QuestSectionCard sectioninfo = item.gameObject.GetComponent<QuestSectionCard>();
            sectioninfo.SectionID = qgo.groupId;
            sectioninfo.theParent = this;

            Texture2D tex;
            if (qgo.imgUrl != null && qgo.imgUrl != string.Empty && images.TryGetValue(qgo.imgUrl, out tex))
            {
                sectioninfo.mapTextureSource = tex;
            }

            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Only plain-grid cards are destroyed; recycle items stay and are hidden at the start of the
    /// next build.
    /// </summary>
    public void clearList()
    {
		foreach(QuestSectionCard section in SectionLists)
		{
			GameObject.Destroy(section.gameObject);	
		}
		SectionLists.Clear();
        memberIds.Clear();
        avalibleQuestGroupList.Clear();
		
	}
	
	/// <summary>
	/// Flips the complete filter, updates its check mark and rebuilds the list; it does nothing
	/// while a build runs.
	/// </summary>
	public void CloseCompleteArea()
	{
        if (isLock) return;
		if(isCompleteAreaOpen)
		{
			completeCheckSprite.gameObject.SetActive(true);
            isCompleteAreaOpen = false;
        }
		else
		{
			completeCheckSprite.gameObject.SetActive(false);
            isCompleteAreaOpen = true;
        }
		
		StartCoroutine(openList());
	}
	
	/// <summary>
	/// Flips the passed filter and rebuilds the list. The complete button is refreshed because it
	/// is usable only while the passed area is open.
	/// </summary>
	public void ClosePassedArea()
	{
        if (isLock) return;

        if (isPassedAreaOpen)
		{
			passedCheckSprite.gameObject.SetActive(true);
            isPassedAreaOpen = false;
        }
		else
		{
			passedCheckSprite.gameObject.SetActive(false);
            isPassedAreaOpen = true;
        }
		
		EnableCompleteBtn();
		
		StartCoroutine(openList());
	}
	
	/// <summary>
	/// With the passed area closed, the button is disabled and fades from alpha 1 to 0.33 over 0.2
	/// seconds. With it open, the button is enabled and fades back up from 0.33 to 1. Without a
	/// UIWidget on the button, nothing changes.
	/// </summary>
	private void EnableCompleteBtn()
	{
		UIWidget btnBcakground = completeBtn.gameObject.GetComponent<UIWidget>();
		if(btnBcakground != null && !isPassedAreaOpen)
		{
			completeBtn.isEnabled = false;
			
			btnBcakground.alpha = 1;
			TweenParms para = new TweenParms();
			para.Ease( EaseType.EaseOutCubic );
			para.Prop("alpha",  0.33f);
			
			HOTween.To(btnBcakground, 0.2f, para);
		}
		else if(btnBcakground != null && isPassedAreaOpen)
		{
			completeBtn.isEnabled = true;
			
			btnBcakground.alpha = 0.33f;
			
			TweenParms para = new TweenParms();
			para.Ease( EaseType.EaseOutCubic );
			para.Prop("alpha",  1);
			
			HOTween.To(btnBcakground, 0.2f, para);	
		}
	}
    /// <summary>
    /// A group that has no time window counts as closed; otherwise the window is checked against
    /// the approximate server time.
    /// </summary>
    private static bool isQuestTimeOK(QuestGroupObject obj)
    {
        if (obj.time == null)
            return false;
        System.DateTime now = ClientData.GetApproxServerTime();
        return obj.time.IsInTime(now);
    }
}
