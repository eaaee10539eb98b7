/*
 * Lists the guilds that invited the player, a page at a time, and lets the player accept or
 * decline them. GetInviteKnightsGuild asks the server for invite records starting at loadedItems,
 * asks for the guilds named in them, fetches their leaders' avatars and user data, and fills
 * pooled KnightsInfoCard objects from index begin onward. Scrolling to the bottom loads the next
 * page until a short page sets itemsEnd, and a search reloads from the start and then hides cards
 * by the search page's filters. Accept and Decline send the reply and update the cards or reopen
 * the knights page, while SortGuild renames cards to sort keys and repositions the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// One invitation record as returned by ListInviteJoinGuild; only guildID is used to fetch guilds,
/// and UID is checked against the current user.
/// </summary>
public class InviteJoinGuildObject
{
    public string UID;
    public string from;
    public string guildID;
    public bool active;
    public string updatedAt;
}

public class KnightsInviteViewPage : UIFramePage
{

    /// <summary>
    /// Number of guild cards filled so far; it is also the skip value sent to the server and the
    /// start index for the next page's cards.
    /// </summary>
    private int loadedItems = 0;
    /// <summary>
    /// Set once a page returns fewer records than the page limit; further loads then return at once
    /// until OnOpen or Search clears it.
    /// </summary>
    private bool itemsEnd = false;
    public string knightsInfoURL;
    public KnightsInfoPage knightInfoPage;
    public GameObject knightInvitePrefab;
    public UIScrollView TheScroll;
    /// <summary>
    /// Pool of cards in the grid; cards are reused by index and hidden instead of destroyed.
    /// </summary>
    private List<KnightsInfoCard> infoCardList = new List<KnightsInfoCard>();
    public UIGrid itemGrid;
    public UIScrollBar scrollbar;

    public GameObject emptyLabelObj;

    public ButtonController sortBtn;

    public UILabel SortLabel;

    public GuildSearchPage guildSearchPage;
    /// <summary>
    /// Handle of the running load so that a new load can stop the previous one first.
    /// </summary>
    Coroutine inviteLoad;

    /// <summary>
    /// Restarts paging from the beginning each time the page opens.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        loadedItems = 0;
        itemsEnd = false;

        if (inviteLoad != null) StopCoroutine(inviteLoad);
        inviteLoad = StartCoroutine(GetInviteKnightsGuild());
        base.OnOpen(param);
    }

    public override void OnClose()
    {
        foreach (KnightsInfoCard infoCard in infoCardList)
        {
            infoCard.gameObject.SetActive(false);
        }
        base.OnClose();
    }

    public void OpenGuildSearchPage()
    {
        ButtonSFX.ins.Open();
        guildSearchPage.Setup(string.Empty, string.Empty, new MessagePage.Callback(Search), null);
    }
    private void Search(GameObject go)
    {
        itemsEnd = false;
        loadedItems = 0;
        if (inviteLoad != null) StopCoroutine(inviteLoad);
        inviteLoad = StartCoroutine(GetInviteKnightsGuild(true));
    }
    public void OnScrollbarValueChange()
    {
        // Loads the next page only when the scrollbar reaches the end and more items may exist.
        if (scrollbar.value >= 1 && !itemsEnd)
        {
            if (inviteLoad != null) StopCoroutine(inviteLoad);
            inviteLoad = StartCoroutine(GetInviteKnightsGuild());
        }
    }

    /// <summary>
    /// Loads one page of invites into cards starting at index loadedItems; with isSearch no limit
    /// is sent and the loaded cards are filtered afterward.
    /// </summary>
    private IEnumerator GetInviteKnightsGuild(bool isSearch = false)
    {
        if (itemsEnd)
            yield break;

        BaseLobbyMode.instance.OpenConnectingPage();

        // Remembers where this page's cards begin, because loadedItems grows as guilds are added
        // below.
        int begin = loadedItems;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        if (!isSearch)
        {
            param.Add("limit", ClientData.GetGuildSetting().ItemLimitPerPage);
        }
        param.Add("skip", loadedItems);
        ServerResponseObject SRO = new ServerResponseObject();

        IEnumerator call = ServerUtil.RESTCall("ListInviteJoinGuild", param, SRO);
        while (call.MoveNext())
        {
            yield return call.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("ListInviteJoinGuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else
        {
            List<InviteJoinGuildObject> newResult = JsonMapper.ToObject<List<InviteJoinGuildObject>>(SRO.Result);
            // A page shorter than ItemLimitPerPage is taken as the last one; with a limit of 10,
            // getting 7 records sets itemsEnd.
            if (newResult.Count < ClientData.GetGuildSetting().ItemLimitPerPage)
            {
                itemsEnd = true;
            }

            // The empty label shows only when no items are loaded at all, counting earlier pages.
            emptyLabelObj.SetActive(loadedItems + newResult.Count < 1);

            List<string> presidentIDList = new List<string>();
            List<string> guildIDList = new List<string>();
            List<KnightsGuildObject> guildObjectList = new List<KnightsGuildObject>();
            foreach (InviteJoinGuildObject inviteObject in newResult)
            {
                if(inviteObject.UID != ClientData.instance.UserData.UID)
                {
                    Debug.LogWarning("UID different? " + ClientData.instance.UserData.UID.ToString());
                }

                guildIDList.Add(inviteObject.guildID);
            }


            param = new Dictionary<string, object>();
            param.Add("guildIDs", guildIDList);
            SRO = new ServerResponseObject();
            call = ServerUtil.RESTCall("GetGuildList", param, SRO);
            while (call.MoveNext())
            {
                yield return call.Current;
            }
            
            if (SRO.IsFailed)
            {
                Debug.LogWarning("GetGuildList failed!!!");
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
            }
            else if(SRO.Result == "[]")
            {
                Debug.LogWarning("GetGuildList failed!!! ");
            }else
            {
                List<KnightsGuildObject> guildObjects = JsonMapper.ToObject<List<KnightsGuildObject>>(SRO.Result);
                foreach (KnightsGuildObject guildObject in guildObjects)
                {
                    // loadedItems counts only non-null guild entries, each of which has a card, so
                    // later indexes from begin stay aligned.
                    if (guildObject == null)
                    {
                        Debug.LogError("Guild Json fault!\n" + SRO.Result);
                        continue;
                    }
                    loadedItems++;
                    GameObject go = null;
                    // A new card is created only when every pooled card is already taken; for
                    // example with 5 pooled cards the 6th guild instantiates one.
                    if (loadedItems > infoCardList.Count)
                    {
                        go = Instantiate(knightInvitePrefab) as GameObject;
                        go.transform.parent = itemGrid.transform;
                        go.transform.localScale = Vector3.one;
                        go.name = go.name + loadedItems.ToString();
                    }

                    presidentIDList.Add(guildObject.leaderID);
                    if(go != null)
                    {
                        infoCardList.Add(go.GetComponent<KnightsInfoCard>());
                    }
                    guildObjectList.Add(guildObject);
                }
            }
            SRO = new ServerResponseObject();
            call = ClientData.instance.FetchAvatar(presidentIDList, SRO);
            IEnumerator fetchUsers = ClientData.instance.FetchUserData(presidentIDList, ManageFriendsPage.friendIgnoreArr);
            // Because || short-circuits, the user data fetch is only stepped after the avatar
            // fetch has finished.
            while (call.MoveNext() || fetchUsers.MoveNext())
            {
                yield return call.Current;
                yield return fetchUsers.Current;
            }
            // Cards are filled only when the avatar fetch succeeded, since they show leader data;
            // otherwise they keep their previous state.
            if (!SRO.IsFailed)
            {
                for (int i = 0; i < guildObjectList.Count; i++)
                {
                    infoCardList[begin + i].gameObject.SetActive(true);
                    infoCardList[begin + i].SetKnightsInfo(guildObjectList[i],true);
                }
            }
            // Hides and clears every pooled card after this page's guilds, so cards left over from
            // an earlier, longer load do not show.
            for (int i = begin + guildObjectList.Count; i < infoCardList.Count; i++)
            {
                infoCardList[i].gameObject.SetActive(false);
                infoCardList[i].SetKnightsInfo(null, true);
            }

            // Search filtering runs on all loaded cards; a filter is skipped when the name input
            // is empty or the join or direction value is "NoAssign", and a card is shown only if
            // it passes every active filter.
            if (isSearch)
            {
                for (int i = 0; i < infoCardList.Count;i++)
                {
                    if (infoCardList[i].guildObject == null)
                    {
                        infoCardList[i].gameObject.SetActive(false);
                    }else
                    {
                        bool Show = true;
                        if (guildSearchPage.nameInput.value != string.Empty)
                        {
                            Show = Show && infoCardList[i].guildObject.name.Contains(guildSearchPage.nameInput.value);
                        }
                        if (guildSearchPage.joinValue != "NoAssign")
                        {
                            Show = Show && infoCardList[i].guildObject.joinMethod == guildSearchPage.joinValue;
                        }
                        if (guildSearchPage.directionValue != "NoAssign")
                        {
                            Show = Show && infoCardList[i].guildObject.direction == guildSearchPage.directionValue;
                        }
                        infoCardList[i].gameObject.SetActive(Show);
                    }
                }
            }
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    public void AcceptInvite(KnightsGuildObject guildObject)
    {
        ButtonSFX.ins.Click();
        StopCoroutine("Accept");
        StartCoroutine(Accept(guildObject));
    }
    /// <summary>
    /// Accepts one guild's invite; on an "ok" reply it sets that guild as the player's own on the
    /// info page and reopens the knights page.
    /// </summary>
    private IEnumerator Accept(KnightsGuildObject guildObject)
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", guildObject.guildID);
        param.Add("reply", true);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("ReplyInviteJoinGuild", param, SRO);
        while (call.MoveNext())
        {
            yield return call.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("ReplyInviteJoinGuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else if (SRO.Result == "ok")
        {
            // Passing false clears the static detail flag, so the info page reopens in own-guild
            // mode.
            knightInfoPage.SetKnightsGuild(guildObject,false);
            yield return new WaitForSeconds(0.3f);
            BaseLobbyMode.instance.OpenMsg(string.Empty, Caption.Get("ApplySendSuccessAndJoined"), null);
            // Resetting the shared cooldown makes the info page refetch user and guild data
            // instead of using the cache.
            KnightsTabPage.serverCoolDownTime = 0;
            UIFrameManager.CloseURL(URL);
            UIFrameManager.CloseURL("/knightspage/");
            UIFrameManager.GoURL("/knightspage/");
        }

        // This page's object is deactivated whether or not the reply succeeded.
        gameObject.SetActive(false);
        if (itemGrid != null)
        {
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }

        BaseLobbyMode.instance.CloseConnectingPage();
        yield break;
    }

    public void DeclineInvite(KnightsInfoCard infoCard)
    {
        ButtonSFX.ins.Click();
        StopCoroutine("Decline");
        StartCoroutine(Decline(infoCard));
    }

    public void DeclineInviteAll()
    {
        ButtonSFX.ins.Click();
        StopCoroutine("Decline");
        StartCoroutine(Decline(null));
    }
    /// <summary>
    /// Declines one invite, or with a null card or a card without a guild sends no guildID; on an
    /// "ok" reply it hides the matching card, or every card when no guildID was sent.
    /// </summary>
    private IEnumerator Decline(KnightsInfoCard infoCard)
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        if(infoCard != null && infoCard.guildObject != null){
            param.Add("guildID", infoCard.guildObject.guildID);
        }
        param.Add("reply", false);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("ReplyInviteJoinGuild", param, SRO);
        while (call.MoveNext())
        {
            yield return call.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("ReplyInviteJoinGuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else if (SRO.Result == "ok")
        {
            if (infoCard != null && infoCard.guildObject != null)
            {
                infoCard.gameObject.SetActive(false);
            }else{
                for (int i = 0; i < infoCardList.Count; i++)
                {
                    infoCardList[i].gameObject.SetActive(false);
                }
            }
        }

        if (itemGrid != null)
        {
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }
        BaseLobbyMode.instance.CloseConnectingPage();
        yield break;
    }

    public void Sorting()
    {

        // Sorting only opens when the sort button is set and its URL points to the sorting page.
        if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
        {
            return;
        }
        ButtonSFX.ins.Click();
        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, new UIFramePage.SendBack(SortGuild));

        sortBtn.OnIconClick();
    }

    /// <summary>
    /// Renames every card in the grid to its sort key from GetSortName, then repositions the grid
    /// and resets the scroll view to the top.
    /// </summary>
    public void SortGuild()
    {
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        foreach (Transform t in itemGrid.GetChildList())
        {
            KnightsInfoCard kc = t.GetComponent<KnightsInfoCard>();
            kc.gameObject.name = GetSortName(kc);
        }

        if (SortLabel != null)
        {
            SortLabel.text = sortCap;
        }

        itemGrid.Reposition();
        if (itemGrid.cullUnseen)
            itemGrid.CullContent();
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
    }

    /// <summary>
    /// Builds a name whose string order follows the chosen key. Number keys are stored as 999999
    /// minus the value, padded to six digits, so larger values get smaller names: 30 members gives
    /// "999969" and 5 gives "999994", so the 30-member guild comes first in ascending order.
    /// Creation time uses tick counts, so older guilds come first, and any other key falls back to
    /// the guild name.
    /// </summary>
    private string GetSortName(KnightsInfoCard kc)
    {
        int sortValue = -1;
        if (sortingKey.Equals("GuildMember"))
        {
            sortValue = 999999 - kc.guildObject.memberAmount;
            return string.Format("{0:000000}", sortValue);
        }
        else if (sortingKey.Equals("GuildRanking"))
        {
            sortValue = 999999 - kc.guildObject.rank;
            return string.Format("{0:000000}", sortValue);
        }
        else if (sortingKey.Equals("GuildLevel"))
        {
            sortValue = 999999 - kc.guildObject.level;
            return string.Format("{0:000000}", sortValue);
        }
        else if (sortingKey.Equals("GuildCreateTime"))
        {
            return kc.guildObject.createdAt.Ticks.ToString();
        }
        return kc.guildObject.name;
    }

    private void OnEnable()
    {
        // Each time the page is enabled, sorting goes back to creation time and the sort label is
        // refreshed to match.
        sortingKey = "GuildCreateTime";
        RefreshSortCap();

        if (SortLabel != null)
        {
            SortLabel.text = sortCap;
        }
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
