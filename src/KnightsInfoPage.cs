/*
 * Shows one guild's information page, either for the player's own guild or, in detail mode, for a
 * guild handed in earlier through SetKnightsGuild. In own-guild mode OnOpen starts GetGuild, which
 * refreshes cached user and guild data at most every 30 seconds and fetches the leader's avatar
 * before SetInfo fills every label. SetInfo also pools the achievement rows and builds one theme
 * button per achievement type, and UpdateAchievement then shows only the rows of the chosen theme.
 * Notice-board editing is tracked in Update by watching the input's selection, and a submit goes
 * to the server through SetGuildSelfIntro, which reloads the guild on success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
public class KnightsInfoPage : UIFramePage
{
    public UISlider LvProg;
    public UILabel presidentLabel;
    public UILabel memberLabel;
    public UILabel resource1Label;
    public UILabel resource2Label;
    public UILabel building1Label;
    public UILabel building2Label;
    public UILabel building3Label;
    public UILabel building4Label;
    public UILabel levelLabel;
    public UILabel rankingLabel;
    public UIInput noticeBoardInput;
    /// <summary>
    /// Mirrors the notice input's selection state from the last frame, so Update can spot the
    /// moment editing ends.
    /// </summary>
    private bool isEditing;
    /// <summary>
    /// Set by isSubmitMsg and read by CloseSubmitButton to decide whether the typed notice text is
    /// kept or reverted.
    /// </summary>
    private bool isSubmit;

    public GameObject editButton;
    public GameObject submitButton;

    public UILabel achievementTitleLabel;
    public GameObject achievementThemeSelection;
    public UISprite achievementThemeBackground;
    public GameObject achievementThemeButton;
    public UIGrid achievementThemeGrid;
    public UIButton changeThemeButton;
    public UILabel changeThemeLabel;
    public UIScrollView achievementScrollView;
    public UIGrid achievementGrid;
    public GameObject achievementPrefab;
    /// <summary>
    /// Pool of achievement rows under achievementGrid; SetInfo grows it as needed and never
    /// destroys rows, so its length is the largest achievement count seen so far.
    /// </summary>
    public List<KnigthsAchievementObject> achievementObjects = new List<KnigthsAchievementObject>();

    public ButtonController changeIconButton;
    public ButtonController settingButton;

    /// <summary>
    /// Keys into constDesignTable; SetInfo shows their values as the maximums beside the guild and
    /// personal activity points.
    /// </summary>
    private const int guildMaxActivityPointID = 21;
    private const int personMaxActivityPointID = 22;
    [SerializeField]
    UILabel guildActivityLabel;

    [SerializeField]
    UILabel personActivityLabel;

    /// <summary>
    /// Static, so it keeps its value between openings; SetKnightsGuild sets it and OnOpen reads it
    /// to choose between detail mode and own-guild mode.
    /// </summary>
    public static bool IsDetail = false;
    /// <summary>
    /// Guild currently displayed; it is set either by SetKnightsGuild or by GetGuild from the
    /// user's cached guild.
    /// </summary>
    private KnightsGuildObject guildObject;
    public SwitchContentPage RightPage;
    public WebViewPage fullVerWebView;

    /// <summary>
    /// Detail mode shows a guild set beforehand and hides all editing controls, while own-guild
    /// mode loads the player's guild and enables controls by the player's guild job.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        fullVerWebView = BaseLobbyMode.instance.GetHomePageWebView();
        BaseLobbyMode.instance.TriggerTutorial("Tut/knights_basic");

        isEditing = false;
        submitButton.SetActive(false);

        RightPage = UIFrameManager.GetPageFromURL("/switchcontentpage/") as SwitchContentPage;
        UIFramePage kgp = UIFrameManager.GetPageFromURL("/knightspage/");

        // In detail mode no server call is made, so guildObject must already have been set through
        // SetKnightsGuild.
        if (IsDetail)
        {
            SetInfo();
            editButton.SetActive(false);
            settingButton.gameObject.SetActive(false);
            changeIconButton.gameObject.SetActive(false);

            if(kgp != null)
            {
                KnightsTabPage tab = (KnightsTabPage)kgp;
                // Points the tab page back at the list view, so leaving the detail view returns to
                // the guild list.
                tab.ChangeLocation(this, "/knightslistview/");
            }
        }
        else
        {
            editButton.SetActive(true);
            settingButton.gameObject.SetActive(true);
            StopCoroutine(GetGuild());
            StartCoroutine(GetGuild());
            if (kgp != null)
            {
                KnightsTabPage tab = (KnightsTabPage)kgp;
                tab.showTab = true;
                tab.ChangeLocation(kgp, "/homepage/");
            }

            KnightsGuildSetting setting = ClientData.GetGuildSetting();
            noticeBoardInput.characterLimit = setting.NoticeBoardTextLimit;

            // Only the permission entry for the player's job changes the buttons; if no entry
            // matches, the edit button stays shown and the icon button keeps whatever state it had
            // before.
            foreach (KnightsGuildPermission permission in setting.Permission)
            {
                if(permission.Job == ClientData.instance.UserData.guildJob)
                {
                    editButton.SetActive(permission.Actions.Contains("noticeBoard"));
                    changeIconButton.gameObject.SetActive(permission.Actions.Contains("iconID"));
                }
            }
        }
        base.OnOpen(param);
    }

    public void ClickEditNoticeBoard()
    {
        noticeBoardInput.isSelected = true;
        ButtonSFX.ins.Open();
    }

    public void SubmitNoticeBoard()
    {
        noticeBoardInput.isSelected = false;
        // A request is sent only when the text differs from the stored notice, so closing the
        // editor unchanged costs no server call.
        if (noticeBoardInput.label.text != guildObject.noticeBoard)
        {
            StopCoroutine("SetGuildSelfIntro");
            StartCoroutine(SetGuildSelfIntro());
        }
    }

    public void OpenAchievemntThemeSelection()
    {
        ButtonSFX.ins.Open();
        achievementThemeSelection.SetActive(true);

        // Each theme button is named after its achievement type number by SetInfo, so the caption
        // key is built from the child's name.
        for (int i = 0; i < achievementThemeGrid.transform.childCount; i++)
        {
            UILabel titleLabel = achievementThemeGrid.transform.GetChild(i).GetComponentInChildren<UILabel>();
            if(titleLabel != null)
            {
                titleLabel.text = Caption.Get("GuildAchievementsTheme"+ achievementThemeGrid.transform.GetChild(i).name);
            }
        }
    }

    public void ChangeAchievemntTheme(string achievemntType)
    {
        changeThemeLabel.text = Caption.Get("GuildAchievementsTheme" + achievemntType);
        // The argument is a button name such as "3", so it must parse as an integer; a non-numeric
        // name makes Convert.ToInt32 throw.
        UpdateAchievement(System.Convert.ToInt32(achievemntType));
    }

    /// <summary>
    /// Saves the notice text on the server and, on success, reloads the guild so the page shows the
    /// stored text.
    /// </summary>
    private IEnumerator SetGuildSelfIntro()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("key", "noticeBoard");
        param.Add("val", noticeBoardInput.label.text);
        ServerResponseObject sro = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("SetGuildInfo", param, sro);
        // Drives the REST call's enumerator by hand, yielding each step so it runs inside this
        // coroutine.
        while (call.MoveNext())
        {
            yield return call.Current;
        }

        if (sro.IsFailed)
        {
            Debug.LogWarning("SetGuildSelfIntro failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + sro.Result, null);
        }
        else if (sro.Result.Length > 5 && sro.Result.Substring(0, 5) == "error")
        {
            Debug.LogWarning(sro.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(sro.Result), null);
            UIFrameManager.HandleError(sro.Result);
        }else
        {
            // Resetting the shared cooldown forces the GetGuild call below to refetch instead of
            // reusing cached data.
            KnightsTabPage.serverCoolDownTime = 0;
            call = GetGuild();
            while (call.MoveNext())
            {
                yield return call.Current;
            }
        }
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// Loads the player's guild into guildObject, fetches the leader's avatar so SetPresidentLabel
    /// can read the name, then fills the page.
    /// </summary>
    private IEnumerator GetGuild()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        //refresh data cache.
        if (Time.realtimeSinceStartup - KnightsTabPage.serverCoolDownTime > 30f)
        {
            IEnumerator updateUser = BaseLobbyMode.instance.OnlyUpdateUserData();
            IEnumerator updateGuild = ClientData.instance.UserData.UpdateKnightsGuild();
            // User data is updated fully before the guild update is stepped, so the two requests
            // run one after the other.
            while (updateUser.MoveNext())
            {
                yield return updateUser.Current;
            }
            while (updateGuild.MoveNext())
            {
                yield return updateGuild.Current;
            }
            KnightsTabPage.serverCoolDownTime = Time.realtimeSinceStartup;
        }
        guildObject = ClientData.instance.UserData.KnightsGuild;

        List<string> idList = new List<string>();
        idList.Add(guildObject.leaderID);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator fetch = ClientData.instance.FetchAvatar(idList, SRO);
        while (fetch.MoveNext())
        {
            yield return fetch.Current;
        }
        SetInfo();
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// Fills every label from guildObject, then rebuilds the achievement rows and theme buttons and
    /// shows the first theme.
    /// </summary>
    private void SetInfo()
    {
        if(guildObject != null)
        {
            SetPresidentLabel();
            memberLabel.text = Caption.Get("member") + "：" + guildObject.memberAmount + "/" + guildObject.maxMemberAmount;

            resource1Label.text = "notDefined5566";
            resource2Label.text = "notDefined5566";

            //建物種類
            building1Label.text = "notDefined5566";
            building2Label.text = "notDefined5566";
            building3Label.text = "notDefined5566";
            building4Label.text = "notDefined5566";

            int maxExp = 0;
            // GetLevelUpInfo writes the current level's exp cap into maxExp and returns the
            // progress fraction used for the bar.
            float proValue = GetLevelUpInfo(guildObject.contribution, ref maxExp);
            LvProg.value = proValue;

            levelLabel.text = Caption.Get("Level") + " " + guildObject.level.ToString() + "  " + Caption.Get("GuildPoint") + " :  " + guildObject.contribution.ToString() + "/" + maxExp.ToString();
            rankingLabel.text = Caption.Get("ranking") + "：" + guildObject.rank.ToString();
            
            noticeBoardInput.label.text = guildObject.noticeBoard;

            // The same local is reused for both maxima, so the guild label must be built before
            // the personal maximum is loaded.
            int maxActivityPoint = ClientData.instance.constDesignTable.GetConstValue(guildMaxActivityPointID);
            guildActivityLabel.text = string.Format("{0}{1}/{2}",Caption.Get("GuildActivity"),guildObject.activityPoint,maxActivityPoint);

            maxActivityPoint = ClientData.instance.constDesignTable.GetConstValue(personMaxActivityPointID);
            personActivityLabel.text = string.Format("{0}{1}/{2}", Caption.Get("PersonActivity"), ClientData.instance.UserData.guildActivityPoint, maxActivityPoint);

            achievementTitleLabel.text = string.Format(Caption.Get("GuildAchievements"), guildObject.name);

            // Collects distinct type1 values in the order they first appear; that order decides
            // the button order and the default theme.
            List<int> achievementTypeList = new List<int>();
            List<GuildAchievement> guildAchievements = ClientData.GetGuildAchievement();
            int awIndex = 0;
            foreach (GuildAchievement aw in guildAchievements)
            {
                if (!achievementTypeList.Contains(aw.type1))
                {
                    achievementTypeList.Add(aw.type1);
                }
                // A row is instantiated only when the pool runs out; existing rows are reused by
                // index.
                if (awIndex >= achievementObjects.Count)
                {
                    GameObject go = Instantiate(achievementPrefab) as GameObject;
                    go.transform.parent = achievementGrid.transform;
                    go.transform.localScale = Vector3.one;
                    KnigthsAchievementObject ao = go.GetComponent<KnigthsAchievementObject>();
                    achievementObjects.Add(ao);
                }
                achievementObjects[awIndex].Setup(aw);
                awIndex++;
            }
            // Rows beyond this list's length are set up with null, so leftovers from a longer
            // earlier list show no stale data.
            for (int i = awIndex; i < achievementObjects.Count; i++)
            {
                achievementObjects[i].Setup(null);
            }
            // Theme buttons are likewise only added, never removed; surplus ones are hidden below.
            while(achievementThemeGrid.transform.childCount < achievementTypeList.Count)
            {
                GameObject go = Instantiate(achievementThemeButton) as GameObject;
                go.transform.parent = achievementThemeGrid.transform;
                go.transform.localScale = Vector3.one;
            }

            for(int i = 0;i < achievementTypeList.Count;i++)
            {
                GameObject go = achievementThemeGrid.transform.GetChild(i).gameObject;
                go.SetActive(true);
                // The button's name carries the type number, which both the theme caption lookup
                // and ChangeAchievemntTheme depend on.
                go.name = achievementTypeList[i].ToString();
            }
            for (int i = achievementTypeList.Count; i < achievementThemeGrid.transform.childCount; i++)
            {
                achievementThemeGrid.transform.GetChild(i).gameObject.SetActive(false);
            }

            // Lays the buttons out in a near-square: for 5 types, ceil(sqrt 5) = 3 per line and
            // ceil(5 / 3) = 2 rows, so the background becomes 120 + 3 cell widths wide and 190 + 2
            // cell heights tall.
            int perLine = Mathf.CeilToInt(Mathf.Sqrt(achievementTypeList.Count));
            achievementThemeGrid.maxPerLine = perLine;
            achievementThemeBackground.width = 120 + (int)(perLine * achievementThemeGrid.cellWidth);
            achievementThemeBackground.height = 190 + (int)(Mathf.CeilToInt((float)achievementTypeList.Count / perLine) * achievementThemeGrid.cellHeight);
            achievementThemeGrid.Reposition();
            achievementThemeGrid.repositionNow = true;

            // With no achievements no theme is selected and every row keeps whatever visibility it
            // had.
            if (achievementTypeList.Count > 0)
            {
                changeThemeLabel.text = Caption.Get("GuildAchievementsTheme" + achievementTypeList[0].ToString());
                UpdateAchievement(achievementTypeList[0]);
            }

            if (RightPage != null)
            {
                // Opens the knights section of the right-hand page and shows this guild's icon and
                // leader there.
                UIFrameManager.GoURL(RightPage.URL + "knights/");
                RightPage.SetupPortraits(guildObject.iconID, guildObject.leaderID);
            }
        }
        else
        {
            Debug.LogError("guildObject is null!!");
        }
    }

    public void OnChangeIconID()
    {
        ButtonSFX.ins.Open();
        UIFramePage selectIconPage = UIFrameManager.GetPageFromURL("/knightsselecticon/");
        if(selectIconPage != null)
        {
            KnightsSelectIconPage selectPage = (KnightsSelectIconPage)selectIconPage;
            selectPage.isCreating = false;

            UIFramePage knightsPage = UIFrameManager.GetPageFromURL("/knightspage/");
            if (knightsPage != null)
            {
                KnightsTabPage tabPage = (KnightsTabPage)knightsPage;
                // Sets this page as the place to return to from the icon picker, and hides the tab
                // bar while picking.
                tabPage.ChangeLocation(selectIconPage, URL);
                tabPage.ActiveTab = selectIconPage;
                tabPage.showTab = false;
            }
            changeIconButton.OnIconClick();

        }
    }

    /// <summary>
    /// Returns progress through the current level as a fraction from 0 to 1 and writes that level's
    /// exp cap into levelMaxExp. With caps 100, 300 and 600, exp 150 passes 100, stops at 300 and
    /// gives (150 - 100) / (300 - 100) = 0.25 with cap 300. At or above the last cap, for example
    /// 700, it returns 1 with cap 600; an empty table gives 1 with cap 0.
    /// </summary>
    public static float GetLevelUpInfo(int exp,ref int levelMaxExp)
    {
        // Negative exp is clamped so the fraction never drops below 0.
        if(exp < 0)
        {
            exp = 0;
        }
        List<KnightsGuildLevelUp> levelTable = ClientData.GetGuildLevelUp();
        int lastLevelUp = 0;
        for (int i = 0; i < levelTable.Count; i++)
        {
            // The table is read in order, so caps must be ascending for the first cap above exp to
            // be the current level's cap.
            if(exp < levelTable[i].guild_exp)
            {
                levelMaxExp = levelTable[i].guild_exp;
                float FixValue = levelTable[i].guild_exp - lastLevelUp;
                float thisLevelValue = exp - lastLevelUp;
                return thisLevelValue / FixValue; 
            }
            lastLevelUp = levelTable[i].guild_exp;
        }
        levelMaxExp = lastLevelUp;
        return 1;
    }

    public void OnOpenSetting()
    {
        ButtonSFX.ins.Open();
        UIFramePage settingPage = UIFrameManager.GetPageFromURL("/knightssetting/");
        if(settingPage != null)
        {
            settingButton.OnIconClick();
        }
    }

    /// <summary>
    /// Shows only rows whose achievement type matches themeType and fills each from the guild's
    /// progress entry with the same id.
    /// </summary>
    public void UpdateAchievement(int themeType)
    {
        foreach(KnigthsAchievementObject ao in achievementObjects)
        {
            if(ao.achievement.type1 != themeType)
            {
                ao.gameObject.SetActive(false);
                continue;
            }
            ao.gameObject.SetActive(true);
            // Resets the row to not active with 0 of 1, which stays shown when the guild has no
            // progress entry for this achievement.
            ao.SetActive(false, 0, 1);
            foreach (AchievementActive aw in guildObject.achievements)
            {
                if (aw.id == ao.achievement.id)
                {
                    ao.SetActive(aw.active,aw.num,aw.max);
                }
            }
        }
        // Repositions the grid and resets the scroll view because hiding rows leaves gaps and may
        // leave the view scrolled past the content.
        achievementGrid.repositionNow = true;
        achievementGrid.Reposition();
        achievementScrollView.ResetPosition();
    }

    private void SetPresidentLabel()
    {
        // Needs the avatar cache that GetGuild fills by fetching the leader's id before SetInfo
        // runs.
        if (ClientData.instance.FetchAvatarCache != null && presidentLabel != null)
        {
            presidentLabel.text = Caption.Get("president") + "：" 
                                + ClientData.instance.GetAvatarWithUID(guildObject.leaderID).name;
        }
    }

    public void isEditingMsg()
    {
        noticeBoardInput.isSelected = true;
    }

    public void isSubmitMsg()
    {
        isSubmit = true;
    }
    void Start()
    {
    }

    /// <summary>
    /// Closes the right-hand page this page opened in SetInfo, so it does not stay open after this
    /// page goes away.
    /// </summary>
    void OnDisable()
    {
        if(RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
    }

    /// <summary>
    /// Runs after the notice input loses focus; the 0.15 second wait comes before the buttons are
    /// swapped back.
    /// </summary>
    IEnumerator CloseSubmitButton()
    {
        yield return new WaitForSeconds(0.15f);
        submitButton.SetActive(false);
        editButton.SetActive(true);
        if (!isSubmit)
        {
            // Without a submit the input goes back to the stored notice, discarding the edit.
            noticeBoardInput.text = guildObject.noticeBoard;
        }
    }

    /// <summary>
    /// Detects when the notice input gains and loses selection; losing it ends editing and starts
    /// CloseSubmitButton.
    /// </summary>
    void Update()
    {
        if (!isEditing && noticeBoardInput.isSelected)
        {
            isEditing = true;
        }
        if (isEditing && !noticeBoardInput.isSelected)
        {
            isEditing = false;
            StartCoroutine(CloseSubmitButton());
            isSubmit = false;
        }
    }
    /// <summary>
    /// Takes the first guild from a JSON array, or clears guildObject when the array is empty.
    /// </summary>
    public void SetKnightsGuild(string guildJsonStr)
    {
        KnightsGuildObject[] go = JsonMapper.ToObject<KnightsGuildObject[]>(guildJsonStr);
        if(go.Length > 0)
        {
            guildObject = go[0];
        }
        else
        {
            guildObject = null;
        }
    }

    /// <summary>
    /// Called before opening the page; the default true opens it in read-only detail mode, while
    /// false shows the given guild as the player's own.
    /// </summary>
    public void SetKnightsGuild(KnightsGuildObject _guildObject,bool isDetail = true)
    {
        IsDetail = isDetail;
        guildObject = _guildObject;
    }

	/// <summary>
	/// Does nothing unless the web view exists and the URL map holds a "KnightInfoURL" entry.
	/// </summary>
	public void OpenKnightInfoWebView(){
		if(fullVerWebView == null || ClientData.instance.webAnnoURLs == null ||!ClientData.instance.webAnnoURLs.ContainsKey("KnightInfoURL")){
			return;
		}
		fullVerWebView.OpenActivityDetail(ClientData.instance.webAnnoURLs["KnightInfoURL"], null);
	}
}
