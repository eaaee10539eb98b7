/*
 * Shows the pending applications to join a guild, loads them page by page from the server, and
 * lets the user accept or decline the applicants they check. Open resets the paging state and
 * starts GetApplyList. OnScrollbarValueChange starts GetApplyList again for the next page once the
 * scrollbar reaches the end. Card objects are pooled in applyCardList and reused after OnDisable
 * hides them, so a card's index equals its position in the load order. Agree and Decline gather
 * the checked, visible cards and pass their UIDs to ReplyRequestJoinGuild, which hides the handled
 * cards when the server answers.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

public class KnightsApplyListPage : MonoBehaviour
{
    public UIGrid itemGrid;
    public GameObject applyCardPrefab;
    public UIScrollBar scrollbar;
    public GameObject emptyLabelObj;

    private KnightsGuildObject guildObject;

    /// <summary>
    /// Count of applications received so far. It is sent as the skip offset of the next request and
    /// gives the pool index where the next page's cards begin.
    /// </summary>
    private int loadedItems = 0;
    /// <summary>
    /// Set while GetApplyList runs, so scroll events do not start a second, overlapping load.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Becomes true once a page comes back shorter than the page size. After that, scrolling loads
    /// nothing until Open resets it.
    /// </summary>
    private bool itemsEnd = false;

    private KnightsApplyCard activeApply;

    /// <summary>
    /// Pool of card components that grows but never shrinks. Cards past the loaded count stay
    /// hidden and are reused by later loads.
    /// </summary>
    private List<KnightsApplyCard> applyCardList = new List<KnightsApplyCard>();

    public SwitchContentPage RightPage = null;

    public void Open(KnightsGuildObject _guildObject)
    {
        scrollbar.value = 0.0f;
        RightPage = null;

        this.guildObject = _guildObject;

        // Starting again from zero makes the next load refill the pool from its first card instead
        // of creating new cards.
        this.loadedItems = 0;
        this.itemsEnd = false;

        this.StopCoroutine("GetApplyList");
        this.StartCoroutine(GetApplyList());

        if (RightPage != null)
        {
            UIFrameManager.GoURL(RightPage.URL + "knights/");
            RightPage.SetupPortraits(guildObject.iconID, string.Empty);
        }
    }

    /// <summary>
    /// Hides every pooled card without destroying it, so reopening the page reuses the same
    /// objects.
    /// </summary>
    void OnDisable()
    {
        if (applyCardList != null)
            foreach (KnightsApplyCard apply in applyCardList)
                apply.gameObject.SetActive(false);

        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
    }

    public void OnScrollbarValueChange()
    {
        // Loads the next page only when the list is scrolled fully to the end, more items may
        // exist, and no load is running.
        if (scrollbar.value >= 1.0f && itemsEnd == false && isLoading == false)
        {
            this.StopCoroutine("GetApplyList");
            this.StartCoroutine(GetApplyList());
        }
    }

    private IEnumerator GetApplyList()
    {           
        isLoading = true;

        if (itemsEnd)
        {
            isLoading = false;
            yield break;
        }

        BaseLobbyMode.instance.OpenConnectingPage();

        // begin marks the pool index of this page's first card. For example, with 20 items already
        // loaded, the third card of this page is applyCardList[22].
        int begin = loadedItems;
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", guildObject.guildID);
        param.Add("limit", ClientData.GetGuildSetting().ItemLimitPerMemberPage);
        param.Add("skip", loadedItems);

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("ListGuildRequests", param, SRO));
        if (SRO.IsFailed)
        {
            Debug.LogWarning("ListGuildRequests failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else
        {
            Debug.LogWarning(SRO.Result);
            List<ListGuildRequestsResult> newResult = JsonMapper.ToObject<List<ListGuildRequestsResult>>(SRO.Result);

            // A short page means the server has nothing more. The empty label is shown only when
            // loading ends with zero items in total.
            if (newResult.Count < ClientData.GetGuildSetting().ItemLimitPerPage)
            {
                itemsEnd = true;
                emptyLabelObj.SetActive(loadedItems + newResult.Count < 1);
            }

            List<string> idList = new List<string>();
            foreach (ListGuildRequestsResult resultItem in newResult)
            {
                ++loadedItems;

                GameObject go = null;

                // A new card is created only when the loaded count passes the pool size. Otherwise
                // the hidden card at that index is reused.
                if (loadedItems > applyCardList.Count)
                {
                    go = Instantiate(applyCardPrefab) as GameObject;
                    go.transform.parent = itemGrid.transform;
                    go.transform.localScale = Vector3.one;

                    // The number is zero-padded so that names keep load order when compared as
                    // text, for example 9 gives "009" and 10 gives "010".
                    go.name = go.name + loadedItems.ToString("D3");

                    applyCardList.Add(go.GetComponent<KnightsApplyCard>());
                }

                idList.Add(resultItem.UID);
            }

            SRO = new ServerResponseObject();
            // Avatars and user data for every applicant on the page are fetched before any card is
            // set up. If the avatar fetch fails, the page's cards stay hidden.
            yield return StartCoroutine(ClientData.instance.FetchAvatar(idList, SRO));

            if (SRO.IsFailed == false)
            {
                SRO = new ServerResponseObject();
                yield return StartCoroutine(ClientData.instance.FetchUserData(idList, KnightsMemberListPage.memberIgnoreArr));

                // Each UID is matched back to its result entry, so card begin + i gets the same
                // applicant that idList[i] holds.
                for (int i = 0; i < idList.Count; ++i)
                {
                    ListGuildRequestsResult listResult = null;
                    foreach (ListGuildRequestsResult item in newResult)
                    {
                        if (item.UID == idList[i])
                        {
                            listResult = item;
                            break;
                        }
                    }

                    if (listResult == null)
                        continue;

                    applyCardList[begin + i].gameObject.SetActive(true);
                    applyCardList[begin + i].Setup(listResult.UID, listResult.msg, ClientData.instance.GetAvatarWithUID(listResult.UID), ClientData.instance.GetUserDataWithUID(listResult.UID));
                }
            }

            // Repositioning lays out the newly shown cards in the grid.
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }

        BaseLobbyMode.instance.CloseConnectingPage();

        // Cleared last, so the next scroll to the end can start another page.
        isLoading = false;
    }

    /// <summary>
    /// Moves the highlight from the previously chosen card to the card on go. When a detail page is
    /// attached, it receives the applicant's UID and message, or an empty string if the card has no
    /// message label.
    /// </summary>
    public void SelectCard(GameObject go)
    {
        ButtonSFX.ins.Click();

        if (activeApply != null)
            activeApply.LeaderUnit.SelectCard(false);
        
        if (RightPage != null)
            RightPage.SetDisplayObject(go);

        activeApply = go.GetComponent<KnightsApplyCard>();

        activeApply.LeaderUnit.SelectCard(true);
        
        if (RightPage != null)
            RightPage.SetupSnsContent(activeApply.UID, activeApply.msgLabel != null ? activeApply.msgLabel.text : string.Empty);
    }

    public void SelectAll()
    {
        ButtonSFX.ins.Click();
        // Checks every pooled card, including hidden ones. Agree and Decline then skip any card
        // that is not active.
        for (int i = 0; i < applyCardList.Count; ++i)
        {
            applyCardList[i].checkBox.IsChecked = true;
        }
    }

    /// <summary>
    /// Accepts every checked card that is still shown. Cards hidden by an earlier reply are
    /// skipped, because the loop checks whether the card is active as well as its checkbox.
    /// </summary>
    public void Agree()
    {
        ButtonSFX.ins.Click();
        List<string> selectedList = new List<string>();
        for (int i = 0; i < applyCardList.Count; ++i)
        {
            if (applyCardList[i].checkBox.IsChecked == true && applyCardList[i].gameObject.activeSelf)
            {
                selectedList.Add(applyCardList[i].UID);
            }
        }

        if (selectedList.Count == 0)
            return;

        // Add Reccruit condition
        int maxRecruitNumber = guildObject.maxMemberAmount - guildObject.memberAmount;
        // The number accepted may not exceed the guild's free places. For example, a limit of 30
        // with 28 members allows 2, so selecting 3 shows an error and sends nothing.
        if (selectedList.Count > maxRecruitNumber)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_knightsAgreeTooMuch"), null);
            return;
        }

        this.StopCoroutine("ReplyRequestJoinGuild");
        this.StartCoroutine(ReplyRequestJoinGuild(true, selectedList.ToArray()));
    }

    public void Decline()
    {
        // Collects the checked, visible cards as Agree does, but with no capacity check, and sends
        // them with reply false.
        ButtonSFX.ins.Click();
        List<string> selectedList = new List<string>();
        for (int i = 0; i < applyCardList.Count; ++i)
        {
            if (applyCardList[i].checkBox.IsChecked == true && applyCardList[i].gameObject.activeSelf)
            {
                selectedList.Add(applyCardList[i].UID);
            }
        }

        if (selectedList.Count == 0)
            return;

        this.StopCoroutine("ReplyRequestJoinGuild");
        this.StartCoroutine(ReplyRequestJoinGuild(false, selectedList.ToArray()));
    }

    /// <summary>
    /// Sends one request for all target UIDs, with reply true to accept or false to decline, and
    /// shows the server's outcome.
    /// </summary>
    private IEnumerator ReplyRequestJoinGuild(bool reply, string[] targetUIDArr)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("targetUIDArr", targetUIDArr);
        param.Add("guildID", guildObject.guildID);
        param.Add("reply", reply);

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("ReplyRequestJoinGuild", param, SRO));
        if (SRO.IsFailed)
        {
            Debug.LogWarning("ReplyRequestJoinGuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else if (SRO.Result.Length >= 5 && SRO.Result.Substring(0, 5) == "error")	// error_
        {
            // A result beginning with "error" is used as the caption key for the message and is
            // also passed to the shared error handler.
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
            UIFrameManager.HandleError(SRO.Result);

            // remove applicant from the list
            if (SRO.Result == "error_HasGuild")
            {
                // For error_HasGuild every checked card is hidden, so those applicants drop out of
                // the list.
                for (int i = 0; i < applyCardList.Count; ++i)
                    if (applyCardList[i].checkBox.IsChecked == true)
                        applyCardList[i].gameObject.SetActive(false);
            }
        }
        else
        {
            ReplyRequestJoinGuildResult newResult = JsonMapper.ToObject<ReplyRequestJoinGuildResult>(SRO.Result);
            
            Debug.LogWarning(SRO.Result);
            if (reply)
            {
                // A single accepted applicant gets the single-join message. Several accepted
                // applicants get a message that includes the guild's name.
                if (targetUIDArr.Length == 1)
                    BaseLobbyMode.instance.OpenFixedMsg(string.Empty, Caption.Get("ReplyJoinGuildSuccess"), null);
                else
                    BaseLobbyMode.instance.OpenFixedMsg(string.Empty, Caption.Get("ReplyMultiJoinGuildSuccess", new string[1] { guildObject.name }), null);
            }
            else
                BaseLobbyMode.instance.OpenFixedMsg(string.Empty, Caption.Get("ReplyJoinGuildSuccessReject"), null);

            // Handled applicants leave the view when each checked card is hidden. The grid then
            // closes the gaps, and any open detail page is closed.
            for (int i = 0; i < applyCardList.Count; ++i)
                if (applyCardList[i].checkBox.IsChecked == true)
                    applyCardList[i].gameObject.SetActive(false);

            itemGrid.repositionNow = true;
            itemGrid.Reposition();

            if (RightPage != null)
            {
                UIFrameManager.CloseURL(RightPage.URL);
            }
        }
       
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    void Start()
    {
    }

    void Update()
    {
    }
}

/// <summary>
/// Reply body of ReplyRequestJoinGuild as mapped by LitJson, whose property names must match the
/// JSON keys.
/// </summary>
public class ReplyRequestJoinGuildResult
{
    public string result { get; set; }
    public List<string> members { get; set; }
}

/// <summary>
/// One pending application from ListGuildRequests. UID keys the avatar and user data lookups, and
/// msg is the text shown on the card.
/// </summary>
public class ListGuildRequestsResult
{
    public string UID { get; set; }
    public string guildName { get; set; }
    public string msg { get; set; }
    public DateTime createdAt { get; set; }
}
