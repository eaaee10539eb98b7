/*
 * Shows a guild's members as a paged list of cards, loads the next page when the scrollbar reaches
 * its end, and lets a user whose guild job allows it promote, demote or kick a selected member.
 * Open resets the paging state, works out manage rights from the guild setting's permissions for
 * the user's job, and starts GetMemberList. GetMemberList asks the server for a page of member
 * IDs, fetches their avatars and user data, and fills cards from a reusable pool. SelectCard sets
 * activeMember, and the manage box callbacks act on that member before reloading the list or
 * raising onChangePresident. Friend requests and self-introduction edits go through the same
 * connecting-page and error-string handling.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class KnightsMemberListPage : MonoBehaviour
{
    /// <summary>
    /// Raised after a successful change of president; when no handler is attached, the list is
    /// reloaded instead.
    /// </summary>
    public delegate void OnChangePresident();
    public OnChangePresident onChangePresident;

    public UIGrid itemGrid;
    public GameObject memberCardPrefab;
    public UIScrollBar scrollbar;
    /// <summary>
    /// Card pool kept across Open calls: a card is created only when loadedItems passes the pool
    /// size, every card is hidden on disable, and cards are shown again as they are refilled.
    /// </summary>
    List<KnightsMemberCard> memberCardList = new List<KnightsMemberCard>();
    KnightsGuildObject guildObject;
    /// <summary>
    /// Count of member IDs received so far. It is both the server skip offset and the pool index
    /// where the next page starts.
    /// </summary>
    int loadedItems;
    /// <summary>
    /// Set while GetMemberList runs, so scroll events cannot start an overlapping load.
    /// </summary>
    bool isLoading;
    /// <summary>
    /// Set once a page returns fewer IDs than the page limit, which stops further loads until Open
    /// clears it.
    /// </summary>
    bool itemsEnd;

    /// <summary>
    /// True when the user's guild job grants at least one of kick, set president or set
    /// vice-president. SelectCard ignores every click while it is false.
    /// </summary>
    bool isManage;
    /// <summary>
    /// Member chosen in SelectCard, and the target of the manage box and of the kick and job
    /// coroutines. It must be set before OpenManageBox runs.
    /// </summary>
    KnightsMemberCard activeMember;
    public GameObject manageButton;
    public MessagePage manageMsg;
    SwitchContentPage RightPage;

    //Friendship request
    string friendsUID = string.Empty;

    /// <summary>
    /// Passed as the second argument to FetchUserData wherever member data is refreshed, in
    /// GetMemberList and SetGuildJob.
    /// </summary>
    public static string[] memberIgnoreArr = { "PVP", "Stage", "Item", "Skills", "Gold", "Gem", "Friends","LotteryProbability" };
    /// <summary>
    /// Scrolls to the top and zeroes loadedItems and itemsEnd, so the first request uses skip 0 and
    /// refills pooled cards from index 0.
    /// </summary>
    public void Open( KnightsGuildObject _guildObject)
    {
        scrollbar.value = 0;
        RightPage = null;
        isManage = false;
        guildObject = _guildObject;
        loadedItems = 0;
        itemsEnd = false;
        manageButton.SetActive( false );

        //Check manage authority
        KnightsGuildSetting setting = ClientData.GetGuildSetting();
        // Every permission entry for the user's job is checked, and any one entry with a
        // qualifying action is enough. Nothing in the loop sets isManage back to false.
        foreach (KnightsGuildPermission p in setting.Permission)
        {
            if (p.Job == ClientData.instance.UserData.guildJob)
            {
                if (p.Actions.Contains("KickFromGuild")
                    || p.Actions.Contains("SetPresident")
                    || p.Actions.Contains("SetVicePresident"))
                {
                    isManage = true;
                }
            }
        }

        StopCoroutine("GetMemberList");
        StartCoroutine(GetMemberList());
    }
    /// <summary>
    /// Hiding every pooled card means a later Open shows only the cards it refills. If the guild
    /// now has fewer members, the extra cards stay hidden.
    /// </summary>
    private void OnDisable()
    {
        if (memberCardList != null)
        {
            foreach (KnightsMemberCard card in memberCardList)
            {
                card.gameObject.SetActive(false);
            }
        }
        manageButton.SetActive(false);
        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
    }
    /// <summary>
    /// Turns a button's collider and UIButton on or off and tints its direct child widgets white or
    /// grey. UILabel children keep their colour, so only sprites and other widgets visibly grey
    /// out.
    /// </summary>
    void ButtonSwitch(GameObject target, bool turnOn)
    {
        target.collider.enabled = turnOn;
        UIButton btn = target.GetComponent<UIButton>();
        if (btn != null)
        {
            btn.enabled = turnOn;
        }
        List<UIWidget> widgetList = new List<UIWidget>();
        for (int i = 0; i < target.transform.childCount; i++)
        {
            UIWidget label = target.transform.GetChild(i).GetComponent<UIWidget>();
            if (label != null)
                widgetList.Add(label);
        }
        for (int i = 0; i < widgetList.Count; i++)
        {
            if (widgetList[i].GetComponent<UILabel>() == null)
                widgetList[i].color = turnOn ? Color.white : Color.grey;
        }
    }
    /// <summary>
    /// The OK button sets president, the No button kicks, and the Yes button depends on the
    /// member's current job: "member" is promoted to vice-president, and any other job is set back
    /// to member. Its label text is rewritten to match.
    /// </summary>
    public void OpenManageBox()
    {
        ButtonSFX.ins.Open();
        if (manageMsg != null)
        {
            bool isMember = activeMember.userDataObj.guildJob == "member";
            if (isMember)
                manageMsg.Setup(Caption.Get("guildManage"), string.Empty, OnSetPresident, OnSetVicePresident, OnKickFromGuild);
            else
                manageMsg.Setup(Caption.Get("guildManage"), string.Empty, OnSetPresident, OnSetMember, OnKickFromGuild);

            for(int i=0; i<manageMsg.YesButton.transform.childCount;i++)
            {
                UILabel label = manageMsg.YesButton.transform.GetChild(i).GetComponent<UILabel>();
                if(label != null)
                {
                    label.text = Caption.Get(isMember ? "SetVice-President" : "SetMember");
                }
            }

            //check authority
            KnightsGuildSetting setting = ClientData.GetGuildSetting();
            // Each button is enabled only when the user's job permission lists the matching
            // action. For example, a job with only KickFromGuild leaves just the No button active.
            foreach (KnightsGuildPermission p in setting.Permission)
            {
                if (p.Job == ClientData.instance.UserData.guildJob)
                {
                    ButtonSwitch(manageMsg.OKButton.gameObject, p.Actions.Contains("SetPresident"));
                    ButtonSwitch(manageMsg.YesButton.gameObject, isMember ? p.Actions.Contains("SetVicePresident") : p.Actions.Contains("SetMember"));
                    ButtonSwitch(manageMsg.NoButton.gameObject, p.Actions.Contains("KickFromGuild"));
                }
            }
        }
    }
    void OnKickFromGuild( GameObject go )
    {
        StartCoroutine( KickFromGuild() );
    }
    /// <summary>
    /// On success the kicked card is only hidden, not removed, and the grid is repositioned and
    /// scrolled to the top, so the list is not fetched again.
    /// </summary>
    IEnumerator KickFromGuild()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
        param.Add("targetUID", activeMember.UID);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("KickFromGuild", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        if (SRO.IsFailed)
        {
            Debug.LogWarning("KickFromGuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result);
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")
        {
            Debug.LogWarning(SRO.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result));
            UIFrameManager.HandleError(SRO.Result);
        }
        else
        {
            activeMember.gameObject.SetActive(false);
            if (RightPage != null)
            {
                UIFrameManager.CloseURL(RightPage.URL);
            }
            manageButton.SetActive(false);
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
            scrollbar.value = 0;
        }
        BaseLobbyMode.instance.CloseConnectingPage();
    }
    void OnSetMember( GameObject go )
    {
        StartCoroutine( SetGuildJob( "member" ) );
    }
    void OnSetVicePresident( GameObject go )
    {
        StartCoroutine( SetGuildJob( "vice-president" ) );
    }
    /// <summary>
    /// Unlike the other requests, this one closes the connecting page inside each error branch. The
    /// success branch closes it itself, before raising onChangePresident or reopening the list.
    /// </summary>
    IEnumerator SetGuildJob( string job )
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
        param.Add("targetUID", activeMember.UID);
        param.Add("job", job);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("SetGuildJob", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        if (SRO.IsFailed)
        {
            Debug.LogWarning("SetGuildJob failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result);
            BaseLobbyMode.instance.CloseConnectingPage();
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")
        {
            Debug.LogWarning(SRO.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result));
            UIFrameManager.HandleError(SRO.Result);
            BaseLobbyMode.instance.CloseConnectingPage();
        }
        else
        {
            // Only the president change hands control to onChangePresident. The job changes to
            // vice-president and member reload the list through Open.
            bool isChangePresident = job == "president";

            //Update user data
            List<string> idList = new List<string>();
            idList.Add(activeMember.UID);

            SRO = new ServerResponseObject();
            // Refetches only the target member's data so that their new job is visible.
            // OnlyUpdateUserData then refreshes the current user's own data, which a president
            // change also affects.
            e = ClientData.instance.FetchUserData(idList, memberIgnoreArr);
            while (e.MoveNext())
                yield return e.Current;
            if (RightPage != null)
            {
                RightPage.SetupKnightsGuildContent(activeMember.UID, activeMember.msgLabel != null ? activeMember.msgLabel.text : string.Empty);
            }

            e = BaseLobbyMode.instance.OnlyUpdateUserData();
            while (e.MoveNext())
                yield return e.Current;
            BaseLobbyMode.instance.CloseConnectingPage();

            if (isChangePresident && onChangePresident != null)
            {
                onChangePresident();
            }
            else
            {
                // Open zeroes loadedItems, so the whole list is requested again and written over
                // the pooled cards from the first one.
                Open(guildObject);
            }
        }
    }
    void OnSetPresident(GameObject go)
    {
        StartCoroutine(SetGuildJob("president"));
    }
    public void EditMsgLabel(UIInput msgLabelInput)
    {
        ButtonSFX.ins.Click();
        msgLabelInput.isSelected = true;
    }
    /// <summary>
    /// Drops focus from the input before sending its current text. A submit made while a send is
    /// running asks to stop the earlier coroutine first.
    /// </summary>
    public void SubmitMsgLabel(KnightsMemberCard memberCard)
    {
        memberCard.msgLabelInput.isSelected = false;

        StopCoroutine("SetGuildSelfIntro");
        StartCoroutine(SetGuildSelfIntro(memberCard));
    }
    /// <summary>
    /// The request carries only the current user's UID and the text. The card stores that text as
    /// its saved message only after the server accepts it.
    /// </summary>
    IEnumerator SetGuildSelfIntro(KnightsMemberCard memberCard)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("msg", memberCard.msgLabelInput.value);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("SetGuildSelfIntro", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        if (SRO.IsFailed)
        {
            Debug.LogWarning("SetGuildSelfIntro failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result);
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")
        {
            Debug.LogWarning(SRO.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result));
            UIFrameManager.HandleError(SRO.Result);
        }
        else
        {
            memberCard.SetOriginMsg(memberCard.msgLabelInput.value);
            memberCard.DisplayOriginMsg();
        }
        BaseLobbyMode.instance.CloseConnectingPage();
    }
    /// <summary>
    /// The next page is requested only when the scrollbar is at or past its end, the list is not
    /// finished, and no load is running.
    /// </summary>
    public void OnScrollbarValueChange()
    {
        if (scrollbar.value >= 1)
        {
            if (!itemsEnd && !isLoading)
            {
                StopCoroutine("GetMemberList");
                StartCoroutine(GetMemberList());
            }
        }
    }
    /// <summary>
    /// Each call fetches one page of up to ItemLimitPerMemberPage IDs starting at loadedItems. For
    /// example, with a limit of 20, a first page of 20 fills cards 0 to 19 and a second page of 7
    /// fills cards 20 to 26 and sets itemsEnd.
    /// </summary>
    IEnumerator GetMemberList()
    {
        isLoading = true;
        if (itemsEnd)
        {
            isLoading = false;
            yield break;
        }
        // Captures the offset before loadedItems is advanced for each ID, so idList[i] maps to
        // card begin + i.
        int begin = loadedItems;
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildName", guildObject.name);
        param.Add("guildID", guildObject.guildID);
        param.Add("limit", ClientData.GetGuildSetting().ItemLimitPerMemberPage);
        param.Add("skip", loadedItems);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("ListGuildMembers", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        if (SRO.IsFailed)
        {
            Debug.LogWarning("ListGuildMembers failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result);
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")
        {
            Debug.LogWarning(SRO.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result));
            UIFrameManager.HandleError(SRO.Result);
        }
        else
        {
            List<string> newResult = JsonMapper.ToObject<List<string>>( SRO.Result );
            // A full page leaves itemsEnd false. If the member count is an exact multiple of the
            // limit, one more scroll sends a request that returns an empty list and only then ends
            // paging.
            if (newResult.Count < ClientData.GetGuildSetting().ItemLimitPerMemberPage)
            {
                itemsEnd = true;
            }
            
            List<string> idList = new List<string>();
            foreach (string result in newResult)
            {
                loadedItems++;

                // The pool grows only when this page reaches past the existing cards. Below that,
                // pooled cards are reused.
                if (loadedItems > memberCardList.Count)
                {
                    GameObject go = Instantiate(memberCardPrefab) as GameObject;				
                    go.transform.parent = itemGrid.transform;
                    go.transform.localScale = Vector3.one;
                    // Appends the load count, padded to three digits, to the instantiated card's
                    // name, for example "003".
                    go.name = go.name + loadedItems.ToString("D3");
                    memberCardList.Add(go.GetComponent<KnightsMemberCard>());
                }
                idList.Add(result);
            }

            SRO = new ServerResponseObject();
            e = ClientData.instance.FetchAvatar(idList, SRO);
            while (e.MoveNext())
                yield return e.Current;

            // The cards are filled and shown only when the avatar fetch succeeds. The grid below
            // is repositioned in either case.
            if (!SRO.IsFailed)
            {
                SRO = new ServerResponseObject();
                e = ClientData.instance.FetchUserData(idList, memberIgnoreArr);
                while (e.MoveNext())
                    yield return e.Current;

                for (int i = 0; i < idList.Count; i++)
                {
                    memberCardList[i + begin].gameObject.SetActive(true);
                    memberCardList[i + begin].Setup(idList[i],
                        ClientData.instance.GetAvatarWithUID(idList[i]),
                        ClientData.instance.GetUserDataWithUID(idList[i]));
                }

                if (RightPage != null)
                {
                    UIFrameManager.GoURL(RightPage.URL + "knights/");
                    RightPage.SetupPortraits(guildObject.iconID, guildObject.leaderID);
                }
            }
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }

        BaseLobbyMode.instance.CloseConnectingPage();
        // The error branches fall through to here as well, so isLoading is always cleared and a
        // later scroll can retry.
        isLoading = false;
    }
    /// <summary>
    /// Ignores clicks when the user has no manage rights, when the object has no card, and when the
    /// card is the user's own. Only another member's card opens the manage box.
    /// </summary>
    public void SelectCard(GameObject go)
    {
        if (isManage == false)
        {
            return;
        }
        if (go == null)
        {
            return;
        }
        ButtonSFX.ins.Click();
        activeMember = go.GetComponent<KnightsMemberCard>();
        if (activeMember == null)
        {
            return;
        }

        if (isManage == true && activeMember.UID != ClientData.instance.UserData.UID)
        {
            OpenManageBox();
        }
    }
    /// <summary>
    /// Skips the user's own card, and reports an error for a member who is already a friend.
    /// Otherwise it remembers the UID and opens an input dialog whose confirm action is
    /// SendFriendRequest.
    /// </summary>
    public void MakeFriend( GameObject go )
    {
        //Check object
        KnightsMemberCard tmp_card = go.GetComponent<KnightsMemberCard>();
        if (tmp_card == null
            || tmp_card.UID.Equals(ClientData.instance.UserData.UID))
        {
            return;
        }
            
        ButtonSFX.ins.Click();
        if ( ClientData.instance.UserData.friends.Contains( tmp_card.UID ) )
        {
            BaseLobbyMode.instance.OpenMsg( Caption.Get("Error"), string.Format(Caption.Get("WithFriendship"), tmp_card.nameLabel.text ) );
            return;
        }

        friendsUID = tmp_card.UID;
        BaseLobbyMode.instance.OpenInputMsg( string.Format(Caption.Get("AddFriendTip"), tmp_card.nameLabel.text,tmp_card.Lv),
                Caption.Get("AddFriendTitle"), SendFriendRequest, null, Caption.Get("AddFriendPosting"),30,true);
    }
    /// <summary>
    /// The message comes from the dialog's input label. If the dialog has no input box, the default
    /// posting caption is sent instead.
    /// </summary>
    public void SendFriendRequest(GameObject go)
    {
        MessagePage msgPage = go.GetComponent<MessagePage>();
        if (msgPage == null)
        {
            Debug.LogWarning("Wrong type. MessagePage is missing");
            return;
        }

        string msg = (msgPage.InputBox != null) ? msgPage.InputBox.label.text : Caption.Get("AddFriendPosting");
        StopCoroutine("adding");
        StartCoroutine(adding(msg));
    }
    /// <summary>
    /// The server result "2" means the target is the user, "1" means a request is already waiting,
    /// and any other successful result counts as sent.
    /// </summary>
    IEnumerator adding(string giveMsg="")
    {
        if (string.IsNullOrEmpty(friendsUID))
        {
            yield break;
        }
        BaseLobbyMode.instance.OpenConnectingPage();

        //Send friend request
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("owner", ClientData.instance.LocalDataCache.seqID);
        param.Add("target", friendsUID);
        param.Add("message", giveMsg);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("Invite", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        BaseLobbyMode.instance.CloseConnectingPage();
        if (SRO.IsFailed)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"));
        }
        else
        {
            string ret = SRO.Result;
            if (ret == "2")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("CanNotBefriendSelf"));
            }
            else if (ret == "1")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("BefriendWaitForReply"));
            }
            else
            {
                Debug.Log(ret);
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("FriendRequestSent"));
            }
        }
        // Cleared after every completed request, whatever the outcome, so each dialog sends at
        // most one request.
        friendsUID = string.Empty;
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
