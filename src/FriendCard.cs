/*
 * Fills a friend or chat card from one of three sources: a guild board message, a chat post, or a
 * friend's user data looked up by UID. Each Setup sets Lv, UID and the inherited avatar field ao,
 * then draws the leader unit's head, level, rarity and element. The UID-based Setup also chooses
 * between two layouts. It shows a request layout with accept and reject buttons, or a friend
 * layout with channel and delete buttons and an optional last-seen time, depending on whether the
 * UID is in the local user's friend list.
 */
using UnityEngine;

public class FriendCard : SNSCardObject
{
    public UILabel FriendNameLabel;
    public UnitsCard LeaderUnit;
    public UILabel MsgLabel;
    public UILabel TimeLabel;
    public int Lv;
    public string UID;
    public UIButton ChannelBtn;
    public UIButton DeleteBtn;
    public UIButton AcceptBtn;
    public UIButton RejectBtn;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(GuildBoardMessage data)
    {
        if (FriendNameLabel != null)
        {
            FriendNameLabel.text = data.name;
        }
        if (MsgLabel != null)
        {
            MsgLabel.text = data.msg;
        }
        if (TimeLabel != null)
        {
            // createdAt is parsed with DateTime.Parse and then shown as the abbreviated month
            // name, day, year and 24-hour time.
            System.DateTime datetime = new System.DateTime();
            datetime = System.DateTime.Parse(data.createdAt);
           
            TimeLabel.text = string.Format("{0:MMM d, yyyy. HH:mm}", datetime);
        }
        Lv = data.lv;
        UID = data.UID;
        // The board message holds avatar info that must be converted, while the chat post overload
        // takes its avatar object as is.
        ao = data.avatarInfo.ToAvatarObject();

        LeaderUnit.LvLabel.text = "Lv." + Lv.ToString();
        // The first team entry is the leader. An ID below 2000 with avatar data is drawn from the
        // avatar; otherwise it is drawn from the unit ID.
        int leaderID = data.team[0];
        if (leaderID < 2000 && ao!=null)
        {
            LeaderUnit.unitSprite.Setup(ao);
        }
        else
        {
            LeaderUnit.unitSprite.Setup(leaderID);
        }

        // Rarity and element are applied only when the unit's static data is found, and an empty
        // element sprite name hides the element icon.
        UnitDataObject leaderUnit = ClientData.GetUnitData(leaderID);
        if(leaderUnit!=null)
        {
            LeaderUnit.Rare.star = leaderUnit.rare;
            LeaderUnit.SetBorder(leaderUnit.rare);
            string elementSprite = UnitsCard.GetElementSpriteName(leaderUnit.GetElement());
            if (!string.IsNullOrEmpty(elementSprite))
            {
                LeaderUnit.ElementSprite.spriteName = elementSprite;
            }
            LeaderUnit.ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(elementSprite));
        }
    }

    /// <summary>
    /// The chat post variant follows the same drawing steps, with the sender's ID taken from
    /// userID.
    /// </summary>
    public void Setup(ChatPostObject data)
    {
        if (FriendNameLabel != null)
        {
            FriendNameLabel.text = data.name;
        }
        if (MsgLabel != null)
        {
            MsgLabel.text = data.msg;
        }
        if (TimeLabel != null)
        {
            System.DateTime datetime = new System.DateTime();
            datetime = System.DateTime.Parse(data.createdAt);

            TimeLabel.text = string.Format("{0:MMM d, yyyy. HH:mm}", datetime);
        }
        Lv = data.lv;
        UID = data.userID;
        ao = data.avatarInfo;
        LeaderUnit.LvLabel.text = "Lv." + Lv.ToString();
        int leaderID = data.team[0];
        if (leaderID < 2000 && ao != null)
        {
            LeaderUnit.unitSprite.Setup(ao);
        }
        else
        {
            LeaderUnit.unitSprite.Setup(leaderID);
        }

        UnitDataObject leaderUnit = ClientData.GetUnitData(leaderID);
        if (leaderUnit != null)
        {
            LeaderUnit.Rare.star = leaderUnit.rare;
            LeaderUnit.SetBorder(leaderUnit.rare);
            string elementSprite = UnitsCard.GetElementSpriteName(leaderUnit.GetElement());
            if (!string.IsNullOrEmpty(elementSprite))
            {
                LeaderUnit.ElementSprite.spriteName = elementSprite;
            }
            LeaderUnit.ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(elementSprite));
        }
    }
    public bool Setup(string friendUID, AvatarObject aObj, bool showLastTime, UserDataObject uObj = null, string msg = "", bool isSearchResult = false)
    {
        // User data comes from the argument or is looked up by UID. Returning false tells the
        // caller that nothing was drawn.
        if (uObj == null)
        {
            uObj = ClientData.instance.GetUserDataWithUID(friendUID);
        }
        if (uObj == null)
        {
            return false;
        }

        UnitObject unitObj = uObj.GetLeader();
        // The shown name defaults to the local name of the main unit and is replaced by the
        // avatar's name when an avatar is given.
        int mainUnitID = UserDataObject.GetMainUnitID(uObj);
        string unitName = uObj.GetUnitObjByID(mainUnitID).GetLocalName();
        if (unitObj == null)
        {
            return false;
        }

        int leaderID = unitObj.id;
        UID = friendUID;
        Lv = unitObj.GetLv();

        ao = aObj;
        if (ao!=null)
        {
            unitName = ao.name;
        }
        LeaderUnit.Setup(leaderID, UnitCardType.onlyhead, false, false, UID, ao);
        // For the player's own main unit, the name label under the head is cleared.
        if (UnitDataObject.IsMyMainUnit(leaderID))
        {
            LeaderUnit.NameLabel.text = string.Empty;
        }
        LeaderUnit.LvLabel.text = "Lv." + Lv.ToString();
        LeaderUnit.Rare.star = ClientData.GetUnitData(leaderID).rare;
        LeaderUnit.SetBorder(ClientData.GetUnitData(leaderID).rare);
		
        // For someone not yet a friend, the request layout is shown. An incoming request with
        // avatar data reads From + name + Request, while search results show only the name.
        if (!ClientData.instance.UserData.friends.Contains(UID))
        {
            //使用try set AvatarObject only happend in Search result.
            if (FriendNameLabel != null)
            {
                if(ao!=null && !isSearchResult)
                {
                    FriendNameLabel.text = Caption.Get("From") + ao.name + Caption.Get("Request");
                }
                else
                {
                    FriendNameLabel.text = unitName;
                }
            }
            if (MsgLabel != null)
                MsgLabel.text = msg;

            if (AcceptBtn != null)
                AcceptBtn.gameObject.SetActive(true);

            if (RejectBtn != null)
                RejectBtn.gameObject.SetActive(true);

            if (ChannelBtn != null)
                ChannelBtn.gameObject.SetActive(false );

            if (DeleteBtn != null)
                DeleteBtn.gameObject.SetActive(false);
        }
        else
        {
            // For a friend, the message is cleared and the channel and delete buttons replace
            // accept and reject.
            if (FriendNameLabel != null)
                FriendNameLabel.text = unitName;
            if (MsgLabel != null)
                MsgLabel.text = string.Empty;

            if (AcceptBtn != null)
                AcceptBtn.gameObject.SetActive(false);

            if (RejectBtn != null)
                RejectBtn.gameObject.SetActive(false);

            if (ChannelBtn != null)
                ChannelBtn.gameObject.SetActive(true );

            if (DeleteBtn != null)
                DeleteBtn.gameObject.SetActive(true);

            if (TimeLabel != null && showLastTime)
            {
                //取得時間長度
                System.DateTime date1 = ClientData.GetApproxServerTime(false);
                // lastAPUpdate is in seconds, counted from 1970-01-01, and adding 9 hours shifts
                // it by a fixed UTC+9 offset.
                System.DateTime date22 = new System.DateTime(1970, 1, 1).AddTicks(uObj.lastAPUpdate * 1000L * 10000L);
                date22 = date22.AddHours(9);
                System.TimeSpan ddTotal = new System.TimeSpan(date1.Ticks - date22.Ticks);
                // For example, 30 hours gives TotalDays 1.25, which "{0:#}" rounds to "1" before
                // the DayAgo caption. 5.6 hours shows "6" with HourAgo, and anything under one
                // hour shows the Now caption.
                if (ddTotal.TotalDays >= 1)
                {
                    TimeLabel.text = string.Format("{0:#}", ddTotal.TotalDays) + Caption.Get("DayAgo");
                }
                else if (ddTotal.TotalHours < 1)
                {
                    TimeLabel.text = Caption.Get("Now");
                }
                else
                {
                    TimeLabel.text = string.Format("{0:#}", ddTotal.TotalHours) + Caption.Get("HourAgo");
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Replaces only the message text; every other field keeps what Setup set.
    /// </summary>
    public void RefreshMsg(string msg)
    {
        if (MsgLabel != null)
        {
            MsgLabel.text = msg;
        }
    }
}
