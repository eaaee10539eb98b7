/*
 * Drives the backpack screen, which lists the player's skills, items or weapons depending on the
 * tab path passed to openList. Skill and weapon lists are built into a pooled recycle grid of at
 * most 40 card objects, and rows past the pool are refilled through drag callbacks that index into
 * skillObjs or weapons. Item cards are instantiated one per shown entry into TheGrid and tracked
 * in CardList so clearList can destroy them. The sort and filter pages are opened with callbacks
 * back into SortSkill, SetWeaponSorting and the Filter*Update methods, which store the new
 * criteria and rebuild the list. Selecting a card highlights it and feeds the right-hand detail
 * page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackpackPage : UIFramePage
{
    private enum BagMode
    {
        SKILL,
        ITEM,
        WEAPON
    };

    /// <summary>
    /// Set by each branch of openList; Update changes card body shapes only while this is WEAPON.
    /// </summary>
    private BagMode bagMode;
    /// <summary>
    /// Its int value is compared with Skill.Element in openList, so the order of BagSkillTab
    /// decides which element each tab shows.
    /// </summary>
    public BagSkillTab skillCurrentTab = BagSkillTab.NONE;
    public WeaponLabel weaponCurrentTab = WeaponLabel.WithShield;

    public UIFramePage RootTabPage;

    public SwitchContentPage RightPage;
    public SecondTabSwitcher TabSwitcher;

    public GameObject ActiveSelectCard;

    public UIScrollView TheScroll;
    public UIGrid TheGrid;

    public GameObject scPrefab;
    public GameObject icPrefab;

    public ButtonController GoBackBtn;
    public UILabel weaponLimitLabel;
    public UILabel sortKeyLabel;
    public ButtonController sortBtn;
    public ButtonController filterBtn;
    public UILabel isEquipLabel;
    public UILabel emptyLabel;

    public WeaponSubPanel weaponInfo;

    /// <summary>
    /// Holds only the item cards created into TheGrid; clearList deactivates and destroys them.
    /// Skill and weapon cards live in recycleGrid and are not tracked here.
    /// </summary>
    List<GameObject> CardList;

    public UIRecycleScrollView recycleScrollView;
    public UIRecycleGrid recycleGrid;
    /// <summary>
    /// Current filtered and sorted weapon list that the recycle grid and OnRecycleItemChange index
    /// into; SortWeapon replaces it on every rebuild.
    /// </summary>
    [SerializeField]
    List<WeaponObject> weapons; //現在のスキンリストの一覧
    /// <summary>
    /// SortWeapon assigns the weapons reference here, so this static field points at the same list
    /// object, not a separate copy.
    /// </summary>
    public static List<WeaponObject> nowWeaponObjs = new List<WeaponObject>(); //現在のスキンリストの一覧
    /// <summary>
    /// Skill IDs in display order, rewritten by sortSkillObj; OnRecycleSkillChange maps grid
    /// indexes onto this list.
    /// </summary>
    List<int> skillObjs = new List<int>();
    /// <summary>
    /// Every owned skill of the current element tab before rarity and type filtering; SortSkill
    /// filters a new list from it, so this keeps the full set between filter changes.
    /// </summary>
    List<Skill> skillObjs2 = new List<Skill>();
    /// <summary>
    /// Null until the first skill tab opens, then set to rarities 1 to 5 and every Skill.Type;
    /// after that only FilterSkillUpdate replaces them, so choices survive reopening.
    /// </summary>
    List<int> skillRares;
    List<int> skillTypes;
    bool noShowSkillMaxLv;
    bool noShowNotHave;
    /// <summary>
    /// Weapon counterparts of the skill filters, set up on the first weapon tab open and replaced
    /// by FilterWeaponUpdate.
    /// </summary>
    List<int> weaponRares;
    List<int> weaponTypes;
    bool noShowWeaponMaxLv;
    /// <summary>
    /// Receives the unfiltered counts once at initialisation and the current filter counts after
    /// each change or weapon open.
    /// </summary>
    [SerializeField]
    FilterBtnState fbState;
    /// <summary>
    /// One-shot return path set by SetGobackURL; CheckGoBack uses it and then clears it.
    /// </summary>
    string GoBackURL = string.Empty;
    /// <summary>
    /// Advances by 0.1 per frame, not per second, so the interval of the shape toggle in Update
    /// depends on frame rate.
    /// </summary>
    private float weaponChangeTime = 0f;
    private bool bWeaponUnitHead = false;
    private bool isEquipWeapon = false;
    /// <summary>
    /// Static press state shared across instances; while isPress is false Update hides weaponInfo,
    /// and after 10 seconds of accumulated press time both values reset.
    /// </summary>
    public static bool isPress = false;
    public static float pressTime = 0.0f;

    void Start()
    {
        // Makes sure a sort key exists before any list is sorted.
        InitialSortKey();
    }

    void Update()
    {
        if (weaponLimitLabel != null)
        {
            // Refreshed every frame so the count stays current while the page is open.
            weaponLimitLabel.text = ClientData.instance.weaponSystem.GetWeaponCount() + "/" + ClientData.instance.weaponSystem.GetWeaponLimit();
        }

        if (isPress)
        {
            pressTime += Time.deltaTime;
        }

        // Caps a press at 10 seconds; the reset also makes the check below hide weaponInfo on the
        // same frame.
        if (pressTime > 10.0f)
        {
            isPress = false;
            pressTime = 0.0f;
        }

        if (weaponInfo != null && weaponInfo.gameObject.activeSelf)
        {
            // The weapon popup only stays visible while a press is in progress.
            if (!isPress)
            {
                weaponInfo.gameObject.SetActive(false);
            }
        }

        // With the 0.1 step, the toggle below fires once the total passes 4, that is after about
        // 40 frames.
        this.weaponChangeTime += 0.1f;
        //武器モードの時、一定間隔で体型を変更する
        if (this.bagMode == BagMode.WEAPON && this.weaponChangeTime > 4f)
        {
            List<UIRecycleScrollViewItem> weaponCards = recycleGrid.GetChildList(true);
            for (int i = 0; i < weaponCards.Count; i++)
            {
                WeaponsCard weapon = weaponCards[i].gameObject.GetComponent<WeaponsCard>();
                // In equipped-only view the cards alternate between the two shapes each interval;
                // otherwise they are all held at the true shape.
                if (isEquipWeapon)
                {
                    weapon.setUnitHeadChange(this.bWeaponUnitHead);
                }
                else
                {
                    weapon.setUnitHeadChange(true);
                }
            }

            //体型を変更する。
            this.bWeaponUnitHead = (!this.bWeaponUnitHead);
            this.weaponChangeTime = 0f;
        }
    }

    void InitialSortKey()
    {
        // Only fills in a default; a key already chosen on the sorting page is kept.
        if (string.IsNullOrEmpty(sortingKey))
        {
            sortingKey = "Seniority";
            // sortCap has to be refreshed after sortingKey changes, because the label shows
            // sortCap.
            RefreshSortCap();

            if (sortKeyLabel != null)
            {
                sortKeyLabel.text = sortCap;
            }
        }
    }

    #region スキル選択
    /// <summary>
    /// Each tab sets skillCurrentTab before calling openList, because openList reads it while
    /// building the list; the path only needs to contain backpackskillpage to select skill mode.
    /// </summary>
    public void selectTabA() { skillCurrentTab = BagSkillTab.NONE; openList("backpackskillpage/none"); }
    public void selectTabB() { skillCurrentTab = BagSkillTab.LIGHTT; openList("backpackskillpage/light"); }
    public void selectTabC() { skillCurrentTab = BagSkillTab.DARKNESS; openList("backpackskillpage/darkness"); }
    public void selectTabD() { skillCurrentTab = BagSkillTab.EARTH; openList("backpackskillpage/earth"); }
    public void selectTabE() { skillCurrentTab = BagSkillTab.WATER; openList("backpackskillpage/water"); }
    public void selectTabF() { skillCurrentTab = BagSkillTab.FIRE; openList("backpackskillpage/fire"); }
    public void selectTabG() { skillCurrentTab = BagSkillTab.WIND; openList("backpackskillpage/wind"); }
    #endregion
    #region 武器選択
    /// <summary>
    /// Same pattern for weapons: weaponCurrentTab is read by SortWeapon and by the category
    /// grouping in FilterWeapon.
    /// </summary>
    public void selectTabWithShield() { weaponCurrentTab = WeaponLabel.WithShield; openList("backpackweaponpage/WithShield"); }

    public void selectTabOneHand() { weaponCurrentTab = WeaponLabel.OneHand; openList("backpackweaponpage/OneHand"); }

    public void selectTabHands() { weaponCurrentTab = WeaponLabel.Hands; openList("backpackweaponpage/Hands"); }

    public void selectTabBow() { weaponCurrentTab = WeaponLabel.Shoot; openList("backpackweaponpage/Bow"); }

    public void selectTabSpecial() { weaponCurrentTab = WeaponLabel.Special; openList("backpackweaponpage/Special"); }

    public void selectBoolEquipWeapon()
    {
        ButtonSFX.ins.Ok();
        // Toggles between all weapons and equipped weapons only; SortWeapon reads this flag to
        // choose the data source and label text.
        isEquipWeapon = !isEquipWeapon;
        //装備ボタンを表記変更
        if (isEquipWeapon)
        {
            isEquipLabel.text = Caption.Get("Weapon_equip");
        }
        else
        {
            isEquipLabel.text = Caption.Get("Weapon_unequip");
        }

        // Clears item cards and scroll position before the rebuild so the new list starts at the
        // top.
        this.clearList();
        if (TheScroll != null) TheScroll.ResetPosition();

        SortWeapon();

        if (TheGrid != null)
        {
            TheGrid.repositionNow = true;
        }
        if (TheScroll != null) TheScroll.ResetPosition();
    }
    #endregion

    public override void OnOpen(string[] param)
    {
        if (RightPage != null)
        {
            // Opens the right detail page under its backpack sub-path together with this page.
            UIFrameManager.GoURL(RightPage.URL + "backpack/");
        }

        if (URL == "/backpackweaponpage/")
        {
            BaseLobbyMode.instance.TriggerTutorial("Tut/weapon_equip");
        }

        // Parameters are joined with no separator, e.g. {"backpackitempage", "#3"} becomes
        // "backpackitempage#3", which openList matches by substring and FilterID splits on '#'.
        string paraString = string.Empty;
        foreach (string p in param)
        {
            paraString += p;
        }
        openList(paraString);

        // リミット解除演出
        BaseLobbyMode.instance.PlayBreakLimitKeyAnimation();

        base.OnOpen(param);
    }

    public override void OnClose()
    {
        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }

        // SetCard works through ActiveSelectCard, so the deselect has to run before the reference
        // is cleared.
        SetCard(false);
        ActiveSelectCard = null;

        clearList();
        base.OnClose();
    }


    public void SelectCard(GameObject target)
    {
        // Without a detail page nothing is selected at all.
        if (RightPage == null) { return; }

        ButtonSFX.ins.Ok();
        // Deselects the previous card first, so at most one card is highlighted.
        SetCard(false);

        ActiveSelectCard = target;

        RightPage.SetDisplayObject(target);

        SetCard(true);
    }

    public void SetCard(bool open)
    {
        if (ActiveSelectCard == null) { return; }

        // The card kind is found by its component, checked in the order skill, item, weapon; only
        // the first match is handled, and only skill and item cards push content to RightPage on
        // open.
        StuffsCard stuffs = ActiveSelectCard.GetComponent<StuffsCard>();
        ItemCard item = ActiveSelectCard.GetComponent<ItemCard>();
        WeaponsCard weapon = ActiveSelectCard.GetComponent<WeaponsCard>();

        if (stuffs != null)
        {
            stuffs.SelectCard(open);
            if (open)
            {
                RightPage.SetupBackpackContent(stuffs.skillID, ShopItemType.Skill, this);
            }
        }
        else
        {
            if (item != null)
            {
                item.SelectCard(open);
                if (open)
                {
                    RightPage.SetupBackpackContent(item.itemID, ShopItemType.Item, this);
                }
            }
            else
            {
                if (weapon != null)
                {
                    weapon.SelectCard(open, false);
                }
            }
        }
    }

    public void openList(string backpackTab)
    {
        // clearList destroys item cards only; skill and weapon cards are reused and refilled by
        // SortSkill or SortWeapon.
        this.clearList();

        if (TheScroll) { TheScroll.ResetPosition(); }

        if (backpackTab.Contains("backpackskillpage")) // スキルリスト
        {
            this.bagMode = BagMode.SKILL;
            skillObjs.Clear();
            skillObjs2.Clear();
            foreach (SkillObject s in ClientData.instance.UserData.skillObjs)
            {
                // FilterID returns true when the tab string has a '#' list that does not contain
                // this ID, so the skill is skipped; with no list every skill passes.
                if (FilterID(backpackTab, s.id))
                {
                    continue;
                }

                Skill skill = Skill.GetSkill(s.id);

                // Keeps only skills whose Element equals the tab's enum value; IDs that
                // Skill.GetSkill cannot resolve are dropped.
                if (skill != null && skill.Element == (int)this.skillCurrentTab)
                {
                    skillObjs.Add(s.id);
                    skillObjs2.Add(skill);
                }
            }

            //空画面関連
            ControlEmptyLabelVisible(ClientData.instance.UserData.skillObjs == null || ClientData.instance.UserData.skillObjs.Count <= 0);

            // Filter lists are created only on the first skill open; the counts tell fbState the
            // unfiltered totals.
            if (skillRares == null)
            {
                skillRares = new List<int>() { 1, 2, 3, 4, 5 };
                fbState.SetInitRareCount(skillRares.Count);
            }
            if (skillTypes == null)
            {
                skillTypes = new List<int>();
                foreach (Skill.Type t in Enum.GetValues(typeof(Skill.Type)))
                {
                    int val = (int)t;
                    skillTypes.Add(val);
                }
                fbState.SetInitTypeCount(skillTypes.Count);
            }

            // SortSkill filters skillObjs2 with the current criteria and writes the ordered IDs
            // into skillObjs before filling the grid.
            SortSkill();

            RightPage.SetupPortraits(2048, string.Empty);

        }
        else if (backpackTab.Contains("backpackitempage")) // アイテムリスト
        {
            this.bagMode = BagMode.ITEM;
            foreach (ObjectContainer stuff in ClientData.instance.UserData.items)
            {
                if (FilterID(backpackTab, stuff.id))
                {
                    continue;
                }

                // Entries with a count below 1 are not shown.
                if (stuff.num < 1)
                {
                    continue;
                }

                GameObject obj = Instantiate(this.icPrefab) as GameObject;
                TheGrid.AddChild(obj.transform);
                MiscUtilities.ResetLocalTransformation(obj.transform);
                obj.SetActive(true);
                // Tracked so the next clearList destroys it.
                CardList.Add(obj);
                ItemCard ic = obj.GetComponent<ItemCard>();
                ic.Setup(stuff.id, StuffCardType.OnlyIcon);
            }

            //空画面関連
            ControlEmptyLabelVisible(ClientData.instance.UserData.items == null || ClientData.instance.UserData.items.Count <= 0);
        }
        else if (backpackTab.Contains("backpackweaponpage")) // 武器リスト
        {
            if (weaponRares == null)
            {
                weaponRares = new List<int>() { 1, 2, 3, 4, 5 };
                fbState.SetInitRareCount(weaponRares.Count);
            }
            if (weaponTypes == null)
            {
                weaponTypes = new List<int>();
                foreach (WeaponType t in Enum.GetValues(typeof(WeaponType)))
                {
                    int val = (int)t;
                    weaponTypes.Add(val);
                }
                fbState.SetInitTypeCount(weaponTypes.Count);
            }
            // Reports the filter state on every weapon open, since filters kept from an earlier
            // visit may already differ from the defaults.
            FilterValue v = new FilterValue();
            v.rareCount = weaponRares.Count;
            v.typeCount = weaponTypes.Count;
            v.notShowLv = noShowWeaponMaxLv;
            fbState.CheckFiltering(v);

            this.bagMode = BagMode.WEAPON;

            // Guarantees the player's weapon list exists before the list is built.
            if (ClientData.instance.UserData.weapons == null)
            {
                ClientData.instance.UserData.weapons = new List<WeaponObject>();
            }

            SortWeapon();
        }

        // Auto-selects the first recycle card; if TheGrid also has a child, that one is selected
        // afterwards and replaces it, because SelectCard deselects the previous card.
        if (recycleGrid != null && RightPage != null)
        {
            List<UIRecycleScrollViewItem> cards = recycleGrid.GetChildList(true);
            if (cards.Count != 0)
            {
                Transform cardTrams = cards[0].transform;
                if (cardTrams != null)
                {
                    GameObject card2 = cardTrams.gameObject;
                    SelectCard(card2);
                }
            }
        }


        if (TheGrid != null)
        {
            this.TheGrid.repositionNow = true;
            if (RightPage != null)
            {
                Transform cardTrams = TheGrid.GetChild(0);
                if (cardTrams != null)
                {
                    GameObject card = cardTrams.gameObject;
                    SelectCard(card);
                }
            }
        }
        if (TheScroll != null) TheScroll.ResetPosition();
    }

    /// <summary>
    /// Does nothing when no empty label is assigned.
    /// </summary>
    void ControlEmptyLabelVisible(bool visible)
    {
        if (emptyLabel != null)
        {
            emptyLabel.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Returns true (caller skips the ID) when content has '#'-separated IDs and iID is not among
    /// them. Example: "backpackitempage#3#7" loses its '/' characters and splits into three parts;
    /// ID 3 returns false and is shown, ID 5 returns true and is skipped.
    /// </summary>
    public static bool FilterID(string content, int iID)
    {
        string[] noshow = content.Replace("/", string.Empty).Split('#');

        bool show = true;
        if (noshow != null && noshow.Length > 1)
        {
            for (int i = 1; i < noshow.Length; i++)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric part, such as the empty
                // string left by a trailing '#'.
                int notShowIDs = Convert.ToInt32(noshow[i]);
                if (notShowIDs == iID)
                {
                    show = false;
                    break;
                }
            }
        }
        else
        {
            // With no '#' list nothing is filtered out.
            show = false;
        }
        return show;
    }

    public void clearList()
    {
        // Created on first use; openList calls clearList before the item branch adds to it.
        if (CardList == null) { CardList = new List<GameObject>(); }

        foreach (GameObject g in CardList)
        {
            g.SetActive(false);
            Destroy(g);
        }
        CardList.Clear();
    }

    public void SetGobackURL(string backURL)
    {
        this.GoBackURL = backURL;
    }

    public void CheckGoBack()
    {
        // A return path set by SetGobackURL takes priority over the normal back button and is
        // cleared after use, so the next back press falls through to GoBackBtn.
        if (!string.IsNullOrEmpty(this.GoBackURL))
        {
            ButtonSFX.ins.Open();
            UIFrameManager.CloseURL(this.positionURL);
            UIFrameManager.GoURL(this.GoBackURL);
            this.GoBackURL = string.Empty;
        }
        else
        {
            GoBackBtn.OnIconClick();
        }
    }

    #region ソート・フィルタリングリスト

    public void Sorting()
    {
        // Acts only when the sort button is routed to the sorting page.
        if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL)) { return; }

        // The callback decides how the chosen key is applied: weapon and dismiss-weapon pages
        // rebuild weapons, every other URL re-sorts skills.
        if (URL.Contains("backpackweaponpage") || URL.Contains("dismissweapontpage"))
        {
            BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SetWeaponSorting);
        }
        else
        {
            BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SortSkill);
        }
        sortBtn.OnIconClick();
    }

    public void FilterWeapon()
    {
        if (filterBtn == null || !filterBtn.goURL.Contains(BaseLobbyMode.filterPageURL)) { return; }

        // タイプ一覧を取得
        List<int> wts = new List<int>();
        foreach (WeaponType t in Enum.GetValues(typeof(WeaponType)))
        {
            int val = (int)t;
            wts.Add(val);
        }

        #region 早々に使われる可能性のない武器部分を失くしておく
        // 10で割れたら、両手の武器、余りは武器カテゴリのID
        List<int> weaponCategorizedTypes = wts.FindAll(item =>
        {
            // Groups types by tens, e.g. type value 23 gives 2 and is kept only when
            // weaponCurrentTab's int value is 2; the last digit plays no part here.
            int nowTypeLabel = item / 10;
            return nowTypeLabel == (int)weaponCurrentTab;
        });
        #endregion

        // The category subset goes in as the last argument, next to the stored weapon filters and
        // with the not-owned option passed as false.
        BaseLobbyMode.instance.OpenFilterPage(weaponRares, weaponTypes, noShowWeaponMaxLv, false, FilterWeaponUpdate, weaponCategorizedTypes);
        filterBtn.OnIconClick();
    }
    public void FilterSkill()
    {
        if (filterBtn == null || !filterBtn.goURL.Contains(BaseLobbyMode.filterPageURL)) { return; }

        // Unlike the weapon filter, the skill filter page also gets the not-owned flag.
        BaseLobbyMode.instance.OpenFilterPage(skillRares, skillTypes, noShowSkillMaxLv, noShowNotHave, FilterSkillUpdate);
        filterBtn.OnIconClick();
    }

    /// <summary>
    /// スキルリストのソート
    /// </summary>
    void SortSkill()
    {
        // Rebuilds the skill recycle grid: filters and sorts into skillObjs, sets the grid's total
        // count, then fills a pool of at most 40 cards with the first entries; rows past the pool
        // are filled by OnRecycleSkillChange while dragging.
        if (string.IsNullOrEmpty(sortingKey))
        {
            InitialSortKey();
        }

        if (sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }

        List<Skill> skillObjs2 = filterSkillObj(skillRares, skillTypes, noShowSkillMaxLv, noShowNotHave);

        sortSkillObj(skillObjs2);

        //☆　武器やスキルリストをフィルタリングでソートしていく為、
        //ここで一覧を表示させる。　新しいリストでやり直す予定
        int allcount = this.skillObjs.Count;
        this.recycleGrid.AllItemCount = allcount;
        this.recycleGrid.Reposition();

        //重複しない武器と矛盾しない武器を準備する
        List<UIRecycleScrollViewItem> weaponCards = recycleGrid.GetChildList(true);
        //上+の距離を確保する。
        recycleScrollView.movement = UIScrollView.Movement.Vertical;

        //①武器のＵＩ内容（体形以外）を以下の流れでいれかえ、武器の体形を左右に切り替える
        //隠しておく
        for (int i = 0; i < weaponCards.Count; i++)
        {
            // Every pooled card is hidden first, so cards past the end of a shorter new list stay
            // hidden.
            GameObject obj = weaponCards[i].gameObject;
            obj.SetActive(false);
        }

        //表示してく決まっていない武器はCETIFYSkill作成する
        for (int i = 0; i < allcount; i++)
        {
            // Example with 100 skills and an empty pool: i = 0 to 39 create cards, at i = 40
            // neither branch matches and the loop breaks, leaving 60 rows to the drag callback. An
            // existing pool is refilled in place instead.
            StuffsCard s;
            GameObject obj = null;
            //40個しか作らない。最初の場合は作る
            if (i >= weaponCards.Count && weaponCards.Count < 40)
            {
                obj = Instantiate(this.scPrefab) as GameObject;
                s = obj.GetComponent<StuffsCard>();
                s.Setup(this.skillObjs[i], StuffCardType.OnlyIcon, true);
                recycleGrid.AddChild(obj.transform);
                MiscUtilities.ResetLocalTransformation(obj.transform);
                obj.transform.localScale = Vector3.one;
                obj.SetActive(true);
                recycleGrid.Reposition();
                // The child list is read again so the next iteration's count includes the new
                // card.
                weaponCards = recycleGrid.GetChildList(false);
            }
            else if (i < weaponCards.Count)
            {
                //オブジェクトの中身を差し替える
                obj = weaponCards[i].gameObject;
                s = obj.GetComponent<StuffsCard>();
                s.Setup(this.skillObjs[i], StuffCardType.OnlyIcon, true);
                obj.SetActive(true);
            }
            else
            {
                break;
            }

            obj.SetActive(true);
        }
        // Points the drag refill at skill data; SortWeapon installs the weapon handler, so
        // whichever rebuild ran last decides what the grid binds.
        recycleGrid.onDragChangeItem = OnRecycleSkillChange;
        recycleGrid.Reposition();
        if (recycleScrollView != null)
        {
            recycleScrollView.ResetPosition();
        }
        if (TheScroll != null) TheScroll.ResetPosition();
    }

    void FilterSkillUpdate(List<int> newRares, List<int> newValues, bool newNoShowLv, bool newNoShowNotHave)
    {
        // The filter page hands back new lists, which replace the stored ones.
        skillRares = newRares;
        skillTypes = newValues;
        noShowSkillMaxLv = newNoShowLv;
        noShowNotHave = newNoShowNotHave;

        FilterValue v = new FilterValue();
        v.rareCount = skillRares.Count;
        v.typeCount = skillTypes.Count;
        v.notShowLv = noShowSkillMaxLv;
        v.notShowDontHave = noShowNotHave;
        fbState.CheckFiltering(v);

        SortSkill();
    }

    void FilterWeaponUpdate(List<int> newRares, List<int> newValues, bool newNoShowLv, bool newNoShowNotHave)
    {
        // The not-owned flag is ignored for weapons.
        weaponRares = newRares;
        weaponTypes = newValues;
        noShowWeaponMaxLv = newNoShowLv;
        FilterValue v = new FilterValue();
        v.rareCount = weaponRares.Count;
        v.typeCount = weaponTypes.Count;
        v.notShowLv = noShowWeaponMaxLv;
        fbState.CheckFiltering(v);
        SortWeapon();
    }

    #endregion

    #region Sorting Related
    #region 武器カード表示
    void SetWeaponSorting()
    {
        // Sorting-page callback for weapons: rebuilds with the new sortingKey and resets both
        // scroll views.
        this.clearList();
        if (TheScroll != null) TheScroll.ResetPosition();

        SortWeapon();

        if (TheGrid != null)
        {
            TheGrid.repositionNow = true;
        }
        if (TheScroll != null) TheScroll.ResetPosition();
    }

    /// <summary>
    /// 武器マスターデータの順番をフィルタリングも踏まえ、基本、固定などいろんな順番で紐づけ、デーアを作り
    /// </summary>
    void SortWeapon()
    {
        // Rebuilds the weapon grid from the weapon system using the current tab, rarity and type
        // filters, max-level flag and the sort key parsed as WeaponListSortType; the equip toggle
        // chooses between all weapons and equipped ones.
        RefreshSortCap();

        if (string.IsNullOrEmpty(sortingKey))
        {
            InitialSortKey();
        }

        if (sortKeyLabel != null)
        {
            sortKeyLabel.text = sortCap;
        }

        weapons = new List<WeaponObject>();

        WeaponListSortType sortType;
        try
        {
            // A key that is not a WeaponListSortType name makes Enum.Parse throw; the catch falls
            // back to rarity order and rewrites the key and label to match.
            sortType = (WeaponListSortType)(int)Enum.Parse(typeof(WeaponListSortType), sortingKey);
        }
        catch
        {
            sortType = WeaponListSortType.Rare;
            sortKeyLabel.text = Caption.Get("Rare");
            sortingKey = "Rare";
        }

        if (!isEquipWeapon)
        {
            weapons = ClientData.instance.weaponSystem.GetWeaponsByFilter(weaponCurrentTab, weaponRares, weaponTypes, noShowWeaponMaxLv, sortType);
            //装備ボタンを表記変更
            isEquipLabel.text = Caption.Get("Weapon_unequip");
        }
        else
        {
            weapons = ClientData.instance.weaponSystem.GetEquipmentsByFilter(weaponCurrentTab, weaponRares, weaponTypes, noShowWeaponMaxLv, sortType);
            //装備ボタンを表記変更
            isEquipLabel.text = Caption.Get("Weapon_equip");
        }

        //☆　武器やスキルリストをフィルタリングでソートしていく為、
        //ここで一覧を表示させる。　新しいリストでやり直す予定
        int allcount = this.weapons.Count;
        this.recycleGrid.AllItemCount = allcount;
        this.recycleGrid.Reposition();

        //重複しない武器と矛盾しない武器を準備する
        List<UIRecycleScrollViewItem> weaponCards = recycleGrid.GetChildList(true);
        //上+の距離を確保する。
        recycleScrollView.movement = UIScrollView.Movement.Vertical;

        //①武器のＵＩ内容（体形以外）を以下の流れでいれかえ、武器の体形を左右に切り替える
        //隠しておく
        for (int i = 0; i < weaponCards.Count; i++)
        {
            GameObject obj = weaponCards[i].gameObject;
            obj.SetActive(false);
        }

        //表示してく決まっていない武器はCETIFYWeaponCard作成する
        for (int i = 0; i < allcount; i++)
        {
            GameObject obj = null;
            //40個しか作らない。最初の場合は作る
            if (i >= weaponCards.Count && weaponCards.Count < 40)
            {
                // Same pool rule as SortSkill: at most 40 cards are created, existing ones are
                // refilled, and later rows come from OnRecycleItemChange.
                WeaponObject weaponObj = weapons[i];
                obj = Instantiate(this.scPrefab) as GameObject;
                recycleGrid.AddChild(obj.transform);
                MiscUtilities.ResetLocalTransformation(obj.transform);
                obj.SetActive(true);
                WeaponsCard weapon = obj.GetComponent<WeaponsCard>();
                weapon.Setup(weaponObj.uuid, WeaponCardType.OnlyIcon);
                MiscUtilities.ResetLocalTransformation(obj.transform);
                recycleGrid.Reposition();
                weaponCards = recycleGrid.GetChildList(false);
            }
            else if (i < weaponCards.Count)
            {
                //オブジェクトの中身を差し替える
                WeaponObject weaponObj = weapons[i];
                obj = weaponCards[i].gameObject;
                obj.SetActive(true);
                WeaponsCard weapon = obj.GetComponent<WeaponsCard>();
                weapon.Setup(weaponObj.uuid, WeaponCardType.OnlyIcon);
                MiscUtilities.ResetLocalTransformation(obj.transform);
            }
            else
            {
                break;
            }

            obj.SetActive(true);
        }

        // Points the drag refill at weapon data.
        recycleGrid.onDragChangeItem = OnRecycleItemChange;
        recycleGrid.Reposition();
        if (recycleScrollView != null)
        {
            recycleScrollView.ResetPosition();
        }
        if (TheScroll != null) TheScroll.ResetPosition();
        // Publishes the current list through the static field.
        nowWeaponObjs = weapons;
        this.weaponLimitLabel.enabled = true;
        weaponLimitLabel.text = ClientData.instance.weaponSystem.GetWeaponCount() + "/" + ClientData.instance.weaponSystem.GetWeaponLimit();
        // Unlike the skill and item tabs, this empty label reflects the filtered result.
        ControlEmptyLabelVisible(weapons == null || weapons.Count <= 0);
        // A further scroll reset runs after the end of the frame plus 0.1 seconds, later than the
        // immediate resets above.
        StartCoroutine(ResetWeaponCardScroll());
    }

    bool OnRecycleItemChange(int index, UIRecycleScrollViewItem item)
    {
        // Returns false for an index past the end of weapons; otherwise rebinds the pooled card to
        // the weapon at that index and returns true.
        int lastIndex = weapons.Count - 1;
        if (index <= lastIndex)
        {
            item.gameObject.SetActive(true);
            WeaponObject weaponObj = weapons[index];
            WeaponDesignData weaponData = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weaponObj.id);
            WeaponsCard weapon = item.gameObject.GetComponent<WeaponsCard>();
            weapon.Setup(weaponObj.uuid, WeaponCardType.OnlyIcon);
            return true;
        }
        return false;
    }

    bool OnRecycleSkillChange(int index, UIRecycleScrollViewItem item)
    {
        // Same contract as the weapon refill, reading skill IDs from skillObjs.
        int lastIndex = skillObjs.Count - 1;
        if (index <= lastIndex)
        {
            StuffsCard ss = item.gameObject.GetComponent<StuffsCard>();
            ss.Setup(skillObjs[index], StuffCardType.OnlyIcon, true);
            return true;
        }
        return false;
    }

    IEnumerator ResetWeaponCardScroll()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        if (TheScroll != null) TheScroll.ResetPosition();
    }
    #endregion

    /// <summary>
    /// わかりずらいのでアイテム整理する
    /// </summary>
    /// <param name="skillID"></param>
    /// <param name="sortingKey"></param>
    /// <returns></returns>
    internal static int GetSkillSortIdx(int skillID, string sortingKey)
    {
        // Turns a skill and key into a rank: the position in the owned list, the owned count, the
        // level or a named property, plus 1. For Seniority, SkillType and ID that is returned as
        // is, otherwise 999999 minus it. E.g. Level 5 gives 6 and returns 999993; Seniority
        // position 2 returns 3. An unresolved skill under a property key returns 999999.
        int idx = -1;
        if (sortingKey.Equals("Seniority"))//進化回数
        {
            idx = ClientData.instance.UserData.skillObjs.FindIndex(x => x.id == skillID);
        }
        else if (sortingKey.Equals("NumPossessed"))//所持数
        {
            idx = ClientData.instance.GetSkillNum(skillID);
        }
        else if (sortingKey.Equals("Level"))//レベル
        {
            idx = ClientData.instance.GetSkill(skillID).GetLv();
        }
        else//ステータスの並び
        {
            Skill skill = Skill.GetSkill(skillID);
            if (skill == null)
            {
                Debug.LogWarning(skillID + " ?!!!!!");
                return 999999;
            }
            idx = skill.GetPropertyByStr(sortingKey);
        }
        idx++;
        if (sortingKey.Equals("Seniority") || sortingKey.Equals("SkillType") || sortingKey.Equals("ID"))
        {
            idx = 999999 - idx;
        }
        return 999999 - idx;
    }

    /// <summary>
    /// フィルタリング
    /// </summary>
    /// <param name="rares"></param>
    /// <param name="notShowFullLv"></param>
    /// <returns></returns>
    internal static List<ObjectContainer> FilterSkillObj(List<int> rares, List<int> skillTypes, bool notShowFullLv = false, bool notShowDontHave = false)
    {
        // Filters UserData.skills, not the tab list used by filterSkillObj: a skill passes when
        // its rarity and type are in the lists and, if the flags ask, it is below max level and
        // owned at least once. Empty rares or skillTypes lists let nothing through.
        var list = new List<ObjectContainer>(ClientData.instance.UserData.skills);
        return list.FindAll(oc =>
        {
            var sk = Skill.GetSkill(oc.id);
            var sko = ClientData.instance.GetSkill(oc.id);

            bool result = true;
            if (notShowFullLv)
            {
                result &= (sko.GetLv() != sk.GetMaxLv());
            }

            if (notShowDontHave)
            {
                if (ClientData.instance.GetSkillNum(oc.id) < 1)
                {
                    result = false;
                }
            }
            return result && (rares.Contains(sk.Rare) && skillTypes.Contains((int)sk.skillType));
        });
    }

    private void sortSkillObj(List<Skill> objs)
    {
        // Seniority keeps owned-list order, NumPossessed and Level sort descending, ID and
        // SkillType ascending, and any other key is read as a property sorted descending.
        // List.Sort is not stable, so tied skills may come out in any order.
        objs.Sort((u1, u2) =>
        {
            if (sortingKey.Equals("Seniority"))//進化回数
            {
                return ClientData.instance.UserData.skillObjs.FindIndex(x => x.id == u1.id).CompareTo(ClientData.instance.UserData.skillObjs.FindIndex(x => x.id == u2.id));
            }

            if (sortingKey == "NumPossessed")
            {
                return ClientData.instance.GetSkillNum(u2.id).CompareTo(ClientData.instance.GetSkillNum(u1.id));
            }

            if (sortingKey == "Level")
            {
                return ClientData.instance.GetSkill(u2.id).GetLv().CompareTo(ClientData.instance.GetSkill(u1.id).GetLv());
            }

            if (sortingKey == "ID")
            {
                return u1.id.CompareTo(u2.id);
            }

            if (sortingKey == "SkillType")
            {
                return u1.GetPropertyByStr(sortingKey).CompareTo(u2.GetPropertyByStr(sortingKey));
            }
            return u2.GetPropertyByStr(sortingKey).CompareTo(u1.GetPropertyByStr(sortingKey));
        });

        // The sorted IDs replace skillObjs, which the grid and drag callback read.
        skillObjs.Clear();
        for (int i = 0; i < objs.Count; i++)
        {
            skillObjs.Add(objs[i].id);
        }
    }

    private List<Skill> filterSkillObj(List<int> rares, List<int> skillTypes, bool notShowFullLv = false, bool notShowDontHave = false)
    {
        // Returns a new list and leaves skillObjs2 as it was.
        return skillObjs2.FindAll(s =>
        {
            bool result = true;
            if (notShowFullLv)
            {
                var sko = ClientData.instance.GetSkill(s.id);
                result &= (sko.GetLv() != s.GetMaxLv());
            }

            if (notShowDontHave)
            {
                if (ClientData.instance.GetSkillNum(s.id) < 1)
                {
                    result = false;
                }
            }

            return result && (rares.Contains(s.Rare) && skillTypes.Contains((int)s.skillType));
        });
    }
    #endregion

    public void clickWeaponDetail(WeaponsCard weapon)
    {
        // Does nothing while weaponInfo is visible.
        if (weaponInfo != null && weaponInfo.gameObject.activeSelf) { return; }

        UIFramePage page = UIFrameManager.GetPageFromURL("/weapondetailpage/");
        // The detail page is set up before navigating to it and told to return to the backpack
        // page afterwards.
        WeaponDetailPage detail = page.GetComponent<WeaponDetailPage>();
        detail.Setup(weapon.UID, false);
        UIFrameManager.CloseURL(this.positionURL);
        UIFrameManager.GoURL("/weapondetailpage/");
        detail.SetGobackURL("/backpackpage/");
    }

    /// <summary>
    /// Values 0 to 6 are compared directly with Skill.Element, so their order has to match the
    /// element numbering.
    /// </summary>
    public enum BagSkillTab
    {
        NONE,
        LIGHTT,
        DARKNESS,
        EARTH,
        WATER,
        FIRE,
        WIND,
    };
}
