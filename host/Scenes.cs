using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// The scenes' loaders. Scenes are not written: a loader creates the scene's root objects and adds
/// the components that the code shows the scene holds; their unwritten fields become placeholders.
/// The first registered is scene 0.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Player.RegisterScene("Title", Title);
        Player.RegisterScene("Op", Op);
        Player.RegisterScene("UISystemGen", Lobby);
        Player.RegisterScene("Widgets", Widgets);
        Player.RegisterScene("Stage", Stage);
        Player.RegisterScene("BattleResult", BattleResult);
        Player.RegisterScene("UISystem", Op);
        Player.RegisterScene("GuildArena", GuildArena);
        Player.RegisterScene("StagePreview", StagePreview);
        Player.RegisterScene("UnitPreview", UnitPreview);
        Player.RegisterScene("EventEditor", EventEditorScene);
    }

    /// <summary>The title screen: InitMode.</summary>
    static void Title()
    {
        Player.Add<InitMode>(new GameObject("InitMode"));
    }

    /// <summary>The loading screen: InitPrefab, which loads the lobby additively.</summary>
    static void Op()
    {
        Player.Add<InitPrefab>(new GameObject("InitPrefab"));
    }

    /// <summary>
    /// The lobby's root, "____GameObject", and one object per page with its URL, closed until a URL
    /// opens it. The home page's ticker has its two labels; the sorting and filter pages their key
    /// buttons; a page that is left with a back button has one (BackButton, to the home page). The
    /// developers' console (GmConsole) runs what is submitted in its input.
    /// </summary>
    static void Lobby()
    {
        GameObject root = new GameObject("____GameObject");
        BaseLobbyMode lobby = Player.Add<BaseLobbyMode>(root);
        lobby.InputMsg.InputBox.label = Child<UILabel>(lobby.InputMsg.InputBox, "Label");
        Player.Add<ButtonSFX>(root);
        HomePage home = Page<HomePage>(root, "HomePage", "/homepage");
        home.marqueeLabels = new[] { Child<UILabel>(home, "Marquee0"), Child<UILabel>(home, "Marquee1") };
        Page<BottomIconPage>(root, "BottomIconPage", "/bottomicon/");
        Page<UIFramePage>(root, "BgPage", "/bgpage");
        SwitchContentPage right = Page<SwitchContentPage>(root, "SwitchContentPage", "/switchcontentpage/");
        GachaContentPage gacha = Page<GachaContentPage>(root, "GachaContentPage", "/gachapage");

        UISortingPage sorting = Page<UISortingPage>(root, "SortingPage", "/sortingpage");
        sorting.UnitBtnList = Keys(sorting, sorting.UnitGrid, "ID", "Level", "Rare", "Seniority", "LimitBreak", "Attack", "HP");
        sorting.SkillBtnList = Keys(sorting, sorting.SkillGrid, "ID", "Rare", "Seniority", "NumPossessed");
        sorting.WeaponBtnList = Keys(sorting, sorting.WeaponGrid, "ID", "Level", "Rare");
        sorting.GuildBtnList = Keys(sorting, sorting.GuildGrid, "GuildCreateTime", "GuildLevel", "GuildMember", "GuildRanking");
        sorting.UnitGrid.transform.parent = sorting.ForUnits.transform;
        sorting.SkillGrid.transform.parent = sorting.ForSkills.transform;
        sorting.WeaponGrid.transform.parent = sorting.ForWeapons.transform;
        sorting.GuildGrid.transform.parent = sorting.ForGuilds.transform;
        Back(sorting, Beneath);

        UIFilterPage filter = Page<UIFilterPage>(root, "FilterPage", "/filterpage");
        Set(filter, "rareButtons", Filters(filter, filter, "Rare", 1, 5, (v, i) => v.rare = i));
        Set(filter, "skillTypeButtons", Filters(filter, Get<UIGrid>(filter, "forSkillGrid"), "SkillType", 0, 7, (v, i) => v.skillType = (Skill.Type)i));
        Set(filter, "unitElementButtons", Filters(filter, Get<UIGrid>(filter, "forUnitGrid"), "Element", 0, 4, (v, i) => v.elementType = i));
        Array weaponTypes = Enum.GetValues(typeof(WeaponType));
        Set(filter, "weaponTypeButtons", Filters(filter, Get<UIGrid>(filter, "forWeaponGrid"), "WeaponType", 0, weaponTypes.Length - 1, (v, i) => v.weaponType = (int)weaponTypes.GetValue(i)));
        Get<UIGrid>(filter, "forSkillGrid").transform.parent = Get<GameObject>(filter, "forSkillType").transform;
        Get<UIGrid>(filter, "forUnitGrid").transform.parent = Get<GameObject>(filter, "forUnitElement").transform;
        Get<UIGrid>(filter, "forWeaponGrid").transform.parent = Get<GameObject>(filter, "forWeaponType").transform;
        foreach (string lv in new[] { "notShowLvSkillButton", "notShowLvUnitButton", "notShowLvWeaponButton" })
            On(Get<UIButton>(filter, lv).gameObject, filter, "OnClickNotShowLvButton");
        On(Get<UIButton>(filter, "notShowNotHaveButton").gameObject, filter, "OnClickNotShowNotHaveButton");
        On(Child<UIButton>(filter, "closeButton").gameObject, filter, "OnClickClose");
        Back(filter, Beneath);

        Backpack(root, right);
        WeaponDetail(root);
        Knights(root, home, right);
        Shop(root, right);
        Gacha(root, lobby, gacha);
        GiftPanel gifts = Page<GiftPanel>(root, "GiftPanel", "/giftpanel");
        UnityEngine.Object.Destroy(gifts.giftPrefab);
        gifts.giftPrefab = Prefab<GiftsCard>(gifts, "GiftsCard");
        BackButton(gifts);
        Units(root, right);
        Quests(root, home);
        GmConsole console = Child<GmConsole>(lobby, "GmConsole");
        console.input.onSubmit.Add(new EventDelegate(console, "OnSubmit"));
    }

    /// <summary>
    /// The shops: one PurchaseThingsPage a shop (items, skills, karma, the event shop's zones, and
    /// gems, whose cards are full width without the right page), the right page's "shop" content
    /// (ShopContent, its card objects hidden until chosen), the card prefabs (a click chooses the
    /// card), the event shop's zone list and goods in their two parts, the gift box list closed;
    /// each with the back button; the skill shop's element tabs ("Elem_0" to "Elem_6").
    /// </summary>
    static void Shop(GameObject root, SwitchContentPage right)
    {
        GameObject content = new GameObject("shop");
        content.transform.parent = right.transform;
        ShopContent shop = right.shopContent;
        shop.transform.parent = content.transform;
        foreach (GameObject card in new[] { shop.UnitCardPrefab, shop.SkillCardPrefab, shop.ItemCardPrefab, shop.WeaponPrefab })
            card.SetActive(false);
        string[][] pages = { new[] { "PurchaseItemPage", "/purchaseitempage/" }, new[] { "PurchaseSkillPage", "/purchaseskillpage/" },
            new[] { "KarmaPurchasePage", "/karmapurchasepage/" }, new[] { "PurchaseTradeItemPage", "/purchasetradeitempage/" },
            new[] { "PurchaseGemPage", "/purchasegempage/" } };
        foreach (string[] kind in pages)
        {
            PurchaseThingsPage page = Page<PurchaseThingsPage>(root, kind[0], kind[1]);
            page.RightPage = Wire(page.RightPage, right);
            if (kind[0] == "PurchaseGemPage") page.RightPage = null;
            foreach (GameObject placeholder in new[] { page.ActiveSelectCard, page.CardPrefab, page.ItemPrefab, page.SkillPrefab, page.WeaponPrefab, page.GemCardPrefab, page.PurchaseMainZoneCard, page.PurchaseContent })
                UnityEngine.Object.Destroy(placeholder);
            page.ActiveSelectCard = null;
            page.CardPrefab = ShopCard<UnitsCard>(page, "UnitCard");
            page.ItemPrefab = ShopCard<ItemCard>(page, "ItemCard");
            page.SkillPrefab = ShopCard<StuffsCard>(page, "SkillCard");
            page.WeaponPrefab = ShopCard<WeaponsCard>(page, "WeaponCard");
            page.PurchaseContent = ShopCard<PurchaseItemCard>(page, "PurchaseItemCard");
            page.GemCardPrefab = Prefab<PurchaseGemCard>(page, "GemCard");
            page.PurchaseMainZoneCard = Prefab<PurchaseZoneCard>(page, "ZoneCard");
            On(page.PurchaseMainZoneCard, page.PurchaseMainZoneCard.GetComponent<PurchaseZoneCard>(), "Click");
            page.ActivityGrid.transform.parent = page.ActivityZone.transform;
            page.TheGrid.transform.parent = page.ActivityContent.transform;
            page.ActivityZone.SetActive(false);
            page.GiftBoxContentGrid.transform.parent = page.GiftBoxContentPage.transform;
            page.GiftBoxContentPage.SetActive(false);
            Child<UILabel>(page.GiftBoxContentLabel.AddComponent<UILabel>(), "State Label");
            page.GiftBoxContentLabel.SetActive(false);
            BackButton(page);
            for (int e = 0; kind[0] == "PurchaseSkillPage" && e <= (int)Unit.Element.Wind; e++)
            {
                GameObject tab = Child<UIButton>(page, "Elem_" + e).gameObject;
                On(tab, page, "SetSkillElem", new EventDelegate.Parameter(tab, null));
            }
            if (kind[0] == "PurchaseTradeItemPage") shop.purchaseThingsPage = Wire(shop.purchaseThingsPage, page);
        }
    }

    /// <summary>A card prefab of a shop page: a click on it chooses it (PurchaseThingsPage.SelectCard).</summary>
    static GameObject ShopCard<T>(PurchaseThingsPage page, string name) where T : Component
    {
        GameObject card = Prefab<T>(page, name);
        On(card, page, "SelectCard", new EventDelegate.Parameter(card, null));
        return card;
    }

    /// <summary>
    /// The gacha page's card prefab (a click asks to draw) and the result page ("/gacharesultpage",
    /// its card prefab), which the lobby root shows draws on.
    /// </summary>
    static void Gacha(GameObject root, BaseLobbyMode lobby, GachaContentPage gacha)
    {
        UnityEngine.Object.Destroy(gacha.cardPrefab);
        gacha.cardPrefab = Prefab<GachaCard>(gacha, "GachaCard");
        On(gacha.cardPrefab, gacha.cardPrefab.GetComponent<GachaCard>(), "BuyLottery");
        BackButton(gacha);
        GachaResultPage result = Page<GachaResultPage>(root, "GachaResultPage", "/gacharesultpage");
        UnityEngine.Object.Destroy(result.resultObject);
        result.resultObject = Prefab<GachaResultCard>(result, "GachaResultCard");
        lobby.gachaResultPage = Wire(lobby.gachaResultPage, result);
        UnityEngine.Object.Destroy(lobby.GachaUI);
        lobby.GachaUI = result.gameObject;
    }

    /// <summary>
    /// The units: the team page ("/editteampage/", a card a slot); the unit lists (SelectListPage)
    /// for a team slot ("/selectunitpage/", one pick), to dismiss ("/dismissunitpage/") or lock and
    /// unlock ("/lockedunitspage/") several, and for an item used on a unit ("/usekeypage/",
    /// SelectListPageVer2, one pick, back to the backpack), each with its grid in its scroll view,
    /// its sort and filter buttons, the right page and its back button; the unit detail page
    /// ("/unitdetailpage/ID", its transfer button) and the promotion page over it
    /// ("/transferpage/", its commit button promotes), which shares the detail page's unit card; the friends page
    /// ("/managefriendspage/friends" or ".../requests") with its card prefab.
    /// </summary>
    static void Units(GameObject root, SwitchContentPage right)
    {
        EditTeamPage team = Page<EditTeamPage>(root, "EditTeamPage", "/editteampage/");
        UnityEngine.Object.Destroy(team.teamCardPrefab);
        team.teamCardPrefab = Prefab<UnitsCard>(team, "TeamCard");
        BackButton(team);
        string[][] lists = { new[] { "SelectUnitPage", "/selectunitpage/", "False", team.URL }, new[] { "DismissUnitPage", "/dismissunitpage/", "True", team.URL },
            new[] { "LockedUnitsPage", "/lockedunitspage/", "True", team.URL }, new[] { "UseKeyPage", "/usekeypage/", "False", "/backpackpage/" } };
        foreach (string[] l in lists)
        {
            SelectListPage page = l[0] == "UseKeyPage" ? Page<SelectListPageVer2>(root, l[0], l[1]) : Page<SelectListPage>(root, l[0], l[1]);
            page.multipleChecked = bool.Parse(l[2]);
            page.RightPage = Wire(page.RightPage, right);
            foreach (GameObject placeholder in new[] { page.CardPrefab, page.itemCardPrefab, page.cardBehavior.gameObject })
                UnityEngine.Object.Destroy(placeholder);
            page.cardBehavior = null;
            page.CardPrefab = Prefab<UnitsCard>(page, "UnitCard");
            page.itemCardPrefab = Prefab<ItemCard>(page, "ItemCard");
            page.TheGrid.transform.parent = page.TheScroll.transform;
            page.TheScroll.verticalScrollBar = Child<UIScrollBar>(page.TheScroll, "ScrollBar");
            page.TheScroll.verticalScrollBar.value = 0f;
            page.backButton.goURL = l[3];
            Set(page.backButton, "useBackKey", true);
            On(page.backButton.gameObject, page.backButton, "OnIconClick");
            page.sortBtn.goURL = BaseLobbyMode.sortingPageURL + "/units";
            page.filterBtn.goURL = BaseLobbyMode.filterPageURL + "/unit";
            page.sortBtn.location = page.filterBtn.location = null;
            On(page.sortBtn.gameObject, page, "Sorting");
            On(page.filterBtn.gameObject, page, "OpenFilterPage");
        }

        UnitDetailPage detail = Page<UnitDetailPage>(root, "UnitDetailPage", "/unitdetailpage/");
        detail.BackTeamButton.goURL = team.URL;
        Set(detail.BackTeamButton, "useBackKey", true);
        On(detail.BackTeamButton.gameObject, detail.BackTeamButton, "OnIconClick");
        TransferPage transfer = Page<TransferPage>(root, "TransferPage", "/transferpage/");
        Go(Child<UIButton>(detail, "transferButton").gameObject, null, transfer.URL);
        transfer.Root = Wire(transfer.Root, detail);
        transfer.backStatus = Wire(transfer.backStatus, detail.unitCard);
        UnityEngine.Object.Destroy(transfer.PromoteCardPrefab);
        transfer.PromoteCardPrefab = Prefab<PromotionCard>(transfer, "PromotionCard");
        transfer.BeforeUnitsCard.transform.parent = transfer.UnitBefore.transform;
        transfer.AfterUnitsCard.transform.parent = transfer.UnitAfter.transform;
        On(transfer.CommitButton.gameObject, transfer, "ClickPromotion");
        Back(transfer, detail.URL);

        ManageFriendsPage friends = Page<ManageFriendsPage>(root, "ManageFriendsPage", "/managefriendspage/");
        UnityEngine.Object.Destroy(friends.friendCardPrefab);
        friends.friendCardPrefab = Prefab<FriendCard>(friends, "FriendCard");
        BackButton(friends);
    }

    /// <summary>
    /// The quests: the quest page ("/questpage/", a QuestPanel that the home page's questButton
    /// opens) whose tabs are the chapter lists of the main, branch and irregular chapters (a
    /// QuestSectionPage each, its cards in the recycling grid, its two hiding buttons, completeBtn and
    /// passedBtn, each with its mark); the chapter card (a unit card on the branch list; its
    /// mapTextureSource, hidden in the inspector, empty; a click sets the stage page's chapter and,
    /// through the card's button, goes there); the stage page ("/queststagepage/"), the deploy page
    /// ("/deploypage/": its friend cards, previewButton, goButton) and the stage preview
    /// ("/questinfopage/": a map cell prefab, four team cards and the friend's); each page with its
    /// back button.
    /// </summary>
    static void Quests(GameObject root, HomePage home)
    {
        QuestPanel panel = Page<QuestPanel>(root, "QuestPanel", "/questpage/");
        Go(Child<UIButton>(home, "questButton").gameObject, home, panel.URL);
        BackButton(panel);
        QuestStagePage stages = Page<QuestStagePage>(root, "QuestStagePage", "/queststagepage/");
        stages.stageCardPrefab.SetActive(false);
        Back(stages, panel.URL);
        QuestPanel.QuestTab[] tabs = { QuestPanel.QuestTab.MAIN, QuestPanel.QuestTab.BRANCH, QuestPanel.QuestTab.IRREGULAR };
        panel.tabURLs = new string[tabs.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            string kind = tabs[i].ToString().ToLower();
            QuestSectionPage list = Page<QuestSectionPage>(root, "Quest" + tabs[i] + "Page", "/quest" + kind + "page/");
            panel.tabURLs[i] = list.URL;
            list.questTab = tabs[i];
            list.visibleFlagKeyComplete = "questHideComplete_" + kind;
            list.visibleFlagKeyPassed = "questHidePassed_" + kind;
            On(list.completeBtn.gameObject, list, "CloseCompleteArea");
            On(Child<UIButton>(list, "passedBtn").gameObject, list, "ClosePassedArea");
            UnityEngine.Object.DestroyImmediate(list.TheGrid.gameObject);
            UnityEngine.Object.DestroyImmediate(list.TheScrollView.gameObject);
            UIRecycleGrid grid = Get<UIRecycleGrid>(list, "recycleGrid");
            grid.transform.parent = Get<UIRecycleScrollView>(list, "recycleScrollView").transform;
            UnityEngine.Object.Destroy(list.CardPrefab);
            list.CardPrefab = new GameObject("QuestSectionCard");
            list.CardPrefab.transform.parent = list.transform;
            list.CardPrefab.SetActive(false);
            QuestSectionCard card = Player.Add<QuestSectionCard>(list.CardPrefab);
            card.isUnitCard = tabs[i] == QuestPanel.QuestTab.BRANCH;
            card.mapTextureSource = null;
            card.TargetPage = Wire(card.TargetPage, stages);
            card.myButton.goURL = stages.URL;
            card.myButton.location = null;
            On(card.gameObject, card, "EnterSection");
            On(card.gameObject, card.myButton, "OnIconClick");
        }

        DeployPage deploy = Page<DeployPage>(root, "DeployPage", "/deploypage/");
        stages.deployPage = Wire(stages.deployPage, deploy);
        UnityEngine.Object.Destroy(deploy.allyCardPrefab);
        deploy.allyCardPrefab = Prefab<UnitsCard>(deploy, "AllyCard");
        On(Child<UIButton>(deploy, "previewButton").gameObject, deploy, "OpenQuestInfo");
        On(Child<UIButton>(deploy, "goButton").gameObject, deploy, "GoStage");
        Back(deploy, stages.URL);
        QuestInfoPage preview = Page<QuestInfoPage>(root, "QuestInfoPage", "/questinfopage/");
        deploy.questInfoPage = Wire(deploy.questInfoPage, preview);
        Prefab<MapCellObject>(preview.mapCellObjPrefab);
        preview.teammatesList = new List<UnitsCard>();
        foreach (string name in new[] { "teammate0", "teammate1", "teammate2", "teammate3", "friend" })
            preview.teammatesList.Add(Child<UnitsCard>(preview.teammatesGrid, name));
        Back(preview, deploy.URL);
    }

    /// <summary>
    /// The lobby's background ("/bgpage", with the home page's part, which also closes the
    /// connecting page): a back button to it closes its page over the one beneath, which stays as it is.
    /// </summary>
    const string Beneath = "/bgpage/homepage";

    /// <summary>A page's back button to that URL, closing the page, also on the back key.</summary>
    static void Back(UIFramePage page, string url)
    {
        BackButton(page).goURL = url;
    }

    /// <summary>
    /// The backpack: its tab page ("/backpackpage/", with the back button) and one BackpackPage a
    /// tab (skills, items, weapons), each with its sort and filter buttons (the items' open
    /// nothing), its cards (a skill or item card's click chooses it, a weapon card's opens its
    /// detail) and, for the recycling grids, the grid inside its scroll view with a scroll bar. The
    /// right page's "backpack" content holds the chosen skill's or item's labels, the AP card and the
    /// use button.
    /// </summary>
    static void Backpack(GameObject root, SwitchContentPage right)
    {
        TabPage tabs = Page<TabPage>(root, "BackpackPage", "/backpackpage/");
        tabs.tabURLs = new[] { "/backpackskillpage/", "/backpackitempage/", "/backpackweaponpage/" };
        BackButton(tabs);
        string[][] kinds = { new[] { "BackpackSkillPage", "/backpackskillpage/", "skills", "skill" },
            new[] { "BackpackItemPage", "/backpackitempage/", null, null },
            new[] { "BackpackWeaponPage", "/backpackweaponpage/", "weapons", "weapon" } };
        for (int k = 0; k < kinds.Length; k++)
        {
            string[] kind = kinds[k];
            BackpackPage page = Page<BackpackPage>(root, kind[0], kind[1]);
            foreach (GameObject placeholder in new[] { page.ActiveSelectCard, page.scPrefab, page.icPrefab, page.RightPage.gameObject, page.GoBackBtn.gameObject })
                UnityEngine.Object.Destroy(placeholder);
            page.ActiveSelectCard = null;
            page.scPrefab = k == 2 ? Prefab<WeaponsCard>(page, "WeaponCard") : Prefab<StuffsCard>(page, "SkillCard");
            page.icPrefab = Prefab<ItemCard>(page, "ItemCard");
            page.RootTabPage = tabs;
            page.RightPage = right;
            page.GoBackBtn = tabs.GetComponentInChildren<ButtonController>(true);
            // The items page has no sorting or filter: its buttons name no such page, so a click does nothing.
            page.sortBtn.goURL = kind[2] == null ? "" : BaseLobbyMode.sortingPageURL + "/" + kind[2];
            page.filterBtn.goURL = kind[3] == null ? "" : BaseLobbyMode.filterPageURL + "/" + kind[3];
            page.sortBtn.location = page.filterBtn.location = null;
            On(page.sortBtn.gameObject, page, "Sorting");
            On(page.filterBtn.gameObject, page, k == 2 ? "FilterWeapon" : "FilterSkill");
            if (k == 2) On(page.scPrefab, page, "clickWeaponDetail", new EventDelegate.Parameter(page.scPrefab.GetComponent<WeaponsCard>(), null));
            else On(page.scPrefab, page, "SelectCard", new EventDelegate.Parameter(page.scPrefab, null));
            On(page.icPrefab, page, "SelectCard", new EventDelegate.Parameter(page.icPrefab, null));
            page.recycleGrid.transform.parent = page.recycleScrollView.transform;
            page.recycleScrollView.verticalScrollBar = Child<UIScrollBar>(page.recycleScrollView, "ScrollBar");
            page.recycleScrollView.verticalScrollBar.value = 0f;
        }
        GameObject content = new GameObject("backpack");
        content.transform.parent = right.transform;
        foreach (Component c in new Component[] { right.backpackNameLabel, right.backpackInfoLabel, right.backpackNumLabel, right.apRecoverCard, right.apLabel, right.useButton.transform })
            c.transform.parent = content.transform;
        On(right.useButton, right, "UseBackpackItem");
    }

    /// <summary>
    /// The weapon detail page with its label rows (7 attributes, 3 tip costs), its 5 reform and 3
    /// enchant slots (a reform slot's three attribute buttons, an enchant slot's button), its tab,
    /// reset, lock, owner (go equip) and next/previous buttons, its tip (closed) holding the tip's
    /// parts (the cost part with its text, OK and no; the enchant result with keep and revert),
    /// its skill panel closed, its back button (CheckGoBack; the back key to the backpack); its status page ("/weapondetailstatus/");
    /// the equip page with its unit card (a click equips the weapon on that unit).
    /// </summary>
    static void WeaponDetail(GameObject root)
    {
        WeaponDetailPage detail = Page<WeaponDetailPage>(root, "WeaponDetailPage", "/weapondetailpage/");
        detail.AttributeTypeLabel = Rows<UILabel>(detail.StatusPage, "AttributeType", 7);
        detail.AttributeNumLabel = Rows<UILabel>(detail.StatusPage, "AttributeNum", 7);
        detail.Reformlists = Rows<UIReformList>(detail.ReformPage, "Reform", 5);
        detail.EnchantLists = Rows<UIEnchantList>(detail.EnchantPage, "Enchant", 3);
        detail.tipCostNameLabel = Rows<UILabel>(detail.tipPowerupPage, "CostName", 3);
        detail.tipCostNumLabel = Rows<UILabel>(detail.tipPowerupPage, "CostNum", 3);
        foreach (Component c in new Component[] { detail.tipPowerupPage.transform, detail.tipEnchantPage.transform, detail.tipTiltleLabel })
            c.transform.parent = detail.tipPage.transform;
        detail.tipContentLabel.transform.parent = detail.tipPowerupPage.transform;
        detail.tipEnchantAttrOldLabel.transform.parent = detail.tipEnchantAttrNewLabel.transform.parent = detail.tipEnchantPage.transform;
        detail.tipPage.SetActive(false);
        detail.skillDetailObj.gameObject.SetActive(false);
        ButtonController back = Player.Add<ButtonController>(detail.backButton);
        back.location = detail;
        back.goURL = "/backpackpage/";
        Set(back, "useBackKey", true);
        On(detail.backButton, detail, "CheckGoBack");
        string[][] buttons = { new[] { "statusTab", "SetUpStatus" }, new[] { "reformTab", "SetUpReform" }, new[] { "enchantTab", "SetUpEnchant" } };
        foreach (string[] b in buttons)
            On(Child<UIButton>(detail, b[0]).gameObject, detail, b[1]);
        foreach (UIReformList reform in detail.Reformlists)
            for (int i = 0; i < 3; i++)
                On(Child<UIButton>(reform.buttons.transform, "attr" + (i + 1) + "Button").gameObject, detail, "ClickReformButton", new EventDelegate.Parameter(i), new EventDelegate.Parameter(reform, "type" + (i + 1)));
        foreach (UIEnchantList enchant in detail.EnchantLists)
            On(enchant.button, detail, "ClickEnchantButton", new EventDelegate.Parameter(enchant, "index"));
        On(detail.resetAllReformButton, detail, "ClickAllReformButton");
        On(detail.lockPic.gameObject, detail, "LockThisWeapon");
        On(detail.ownerButton.gameObject, detail, "OnClickGoEquip");
        On(detail.PrevBtn.gameObject, detail, "GoToPrevious");
        On(detail.NextBtn.gameObject, detail, "GoToNext");
        On(Child<UIButton>(detail.tipPowerupPage.transform, "tipOkButton").gameObject, detail, "OnClickTipOk");
        On(Child<UIButton>(detail.tipPowerupPage.transform, "tipNoButton").gameObject, detail, "OnClickTipNo");
        On(Child<UIButton>(detail.tipEnchantPage.transform, "keepButton").gameObject, detail, "enchantTipYes");
        On(Child<UIButton>(detail.tipEnchantPage.transform, "revertButton").gameObject, detail, "enchantTipNo");
        Page<UIFramePage>(root, "WeaponDetailStatus", "/weapondetailstatus/");
        EquipWeaponPage equip = Page<EquipWeaponPage>(root, "EquipWeaponPage", "/equipweaponpage/");
        UnityEngine.Object.Destroy(equip.unitCardPrefab);
        equip.unitCardPrefab = Prefab<UnitsCard>(equip, "UnitCard");
        On(equip.unitCardPrefab, equip, "SelectUnit", new EventDelegate.Parameter(equip.unitCardPrefab.GetComponent<UnitsCard>(), "unitID"));
        BackButton(equip);
    }

    /// <summary>A card prefab: an inactive object with the card (its own fields placeholders, its selection frame hidden) and its recycle item.</summary>
    static GameObject Prefab<T>(Component owner, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = owner.transform;
        go.SetActive(false);
        Player.Add<T>(go);
        go.AddComponent<UIRecycleScrollViewItem>();
        Transform selector = go.transform.Find("selector");
        if (selector != null) selector.gameObject.SetActive(false);
        return go;
    }

    static T[] Rows<T>(GameObject parent, string name, int count) where T : Component
    {
        T[] rows = new T[count];
        for (int i = 0; i < count; i++) rows[i] = Child<T>(parent.transform, name + i);
        return rows;
    }

    /// <summary>
    /// The knights guilds: the frame ("/knightspage/", opened by the home page's guild button) with
    /// its back button and the pages it shows, wired to each other and to their URLs as the scene
    /// has them; the buttons that the pages' code only names are wired to their handlers.
    /// </summary>
    static void Knights(GameObject root, HomePage home, SwitchContentPage right)
    {
        KnightsTabPage tab = Page<KnightsTabPage>(root, "KnightsTabPage", "/knightspage/");
        KnightsFreeMainPage free = Page<KnightsFreeMainPage>(root, "KnightsFreeMainPage", "/knightsfreemain/");
        KnightsSelectIconPage icons = Page<KnightsSelectIconPage>(root, "KnightsSelectIconPage", "/knightsselecticon/");
        KnightsInfoPage info = Page<KnightsInfoPage>(root, "KnightsInfoPage", "/knightsinfo/");
        KnightsListViewPage list = Page<KnightsListViewPage>(root, "KnightsListViewPage", "/knightslistview/");
        KnightsInviteViewPage invites = Page<KnightsInviteViewPage>(root, "KnightsInviteViewPage", "/knightsinviteview/");
        Go(home.knightsGuildButton, home, tab.URL);
        On(tab.backButton.gameObject, tab.backButton, "OnIconClick");
        Set(tab.backButton, "useBackKey", true);

        free.knigthsTabURL = tab.URL;
        free.knightsSelectIconURL = icons.URL;
        free.selectIconPage = Wire(free.selectIconPage, icons);
        icons.freeMainPage = Wire(icons.freeMainPage, free);
        free.createButtonCtrl.location = free;
        free.createButtonCtrl.goURL = icons.URL;
        On(free.createButtonCtrl.gameObject, free, "CreateKnights");
        Counter(free.InputBox);
        free.knightsListViewURL = list.URL;
        free.knightsInviteViewURL = invites.URL;
        GameObject toList = Child<UIButton>(free, "listViewButton").gameObject;
        On(toList, free, "OnClickListViewButton");
        Go(toList, free, list.URL);
        GameObject toInvites = Child<UIButton>(free, "inviteListButton").gameObject;
        On(toInvites, free, "OnClickInviteListButton");
        Go(toInvites, free, invites.URL);

        // The guild list: cards with apply (ApplyJoin) and, on the card, the guild's details (WatchDetail).
        list.knightsInfoURL = info.URL;
        list.knightInfoPage = Wire(list.knightInfoPage, info);
        KnightsInfoCard card = Card(list.knightInfoPrefab);
        On(card.applyButton, list, "ApplyJoin", new EventDelegate.Parameter(card, "guildObject"));
        On(card.gameObject, list, "WatchDetail", new EventDelegate.Parameter(card, "guildObject"));
        On(Child<UIButton>(list, "recommendButton").gameObject, list, "Recommend");
        Lists(list, list.guildSearchPage, list.sortBtn, list.scrollbar);

        // The invites: cards with accept (AcceptInvite, on the apply button) and decline (DeclineInvite).
        invites.knightsInfoURL = info.URL;
        invites.knightInfoPage = Wire(invites.knightInfoPage, info);
        card = Card(invites.knightInvitePrefab);
        On(card.applyButton, invites, "AcceptInvite", new EventDelegate.Parameter(card, "guildObject"));
        On(Child<UIButton>(card, "declineButton").gameObject, invites, "DeclineInvite", new EventDelegate.Parameter(card, null));
        On(Child<UIButton>(invites, "declineAllButton").gameObject, invites, "DeclineInviteAll");
        Lists(invites, invites.guildSearchPage, invites.sortBtn, invites.scrollbar);

        Go(info.changeIconButton.gameObject, info, icons.URL);
        Go(info.settingButton.gameObject, info, "/knightssetting/");
        info.noticeBoardInput.label = Child<UILabel>(info.noticeBoardInput, "Label");
        info.RightPage = Wire(info.RightPage, right);
        info.fullVerWebView = Wire(info.fullVerWebView, home.fullVerWebView);
        // The guild's portraits on the right page, shown with its content "knights".
        GameObject knights = new GameObject("knights");
        knights.transform.parent = right.transform;
        right.portrait.transform.parent = knights.transform;
        right.portraitName.transform.parent = knights.transform;
        right.portraitMsg.transform.parent = knights.transform;
        Members(root, tab, info, home);
    }

    /// <summary>
    /// A member's guild pages: the group page (members, requests to join, chat board), the buildings
    /// and the dungeon, shown by the frame's tab bar (infoTab, groupTab, buildTab, dungeonTab), each
    /// tab closing the other tabs' pages and its own, which it opens again (and the frame's back
    /// button all of them); the cards' and pages' buttons wired to their handlers as the prefabs
    /// have them.
    /// </summary>
    static void Members(GameObject root, KnightsTabPage tab, KnightsInfoPage info, HomePage home)
    {
        KnightsGroupPage group = Page<KnightsGroupPage>(root, "KnightsGroupPage", "/knightsgroup/");
        KnightsBuildPage build = Page<KnightsBuildPage>(root, "KnightsBuildPage", "/knightsbuild/");
        KnightDungeonPage dungeon = Page<KnightDungeonPage>(root, "KnightDungeonPage", "/knightdungeonpage/");
        UIFramePage[] pages = { info, group, build, dungeon };
        string[] tabs = { "infoTab", "groupTab", "buildTab", "dungeonTab" };
        foreach (UIFramePage page in pages)
        {
            UIButton button = Child<UIButton>(tab.tabBar.transform, tabs[System.Array.IndexOf(pages, page)]);
            foreach (UIFramePage other in pages) if (other != page) Closer(button.gameObject, other);
            Go(button.gameObject, page, page.URL);
        }
        foreach (UIFramePage other in pages) if (other != info) Closer(tab.backButton.gameObject, other);

        On(group.memberListTab, group, "OnMemberListTab");
        On(group.chatRoomTab, group, "OnChatRoomTab");
        On(group.applyListTab, group, "OnApplyListTab");
        KnightsMemberListPage members = Player.Add<KnightsMemberListPage>(group.memberList);
        members.manageMsg.gameObject.SetActive(false);
        Child<UILabel>(members.manageMsg.YesButton.transform, "Label");
        members.scrollbar.onChange.Add(new EventDelegate(members, "OnScrollbarValueChange"));
        KnightsMemberCard member = Prefab<KnightsMemberCard>(members.memberCardPrefab);
        On(member.gameObject, members, "SelectCard", new EventDelegate.Parameter(member.gameObject, null));
        On(member.addFriendButton, members, "MakeFriend", new EventDelegate.Parameter(member.gameObject, null));
        On(member.editMsgButton, members, "EditMsgLabel", new EventDelegate.Parameter(member.msgLabelInput, null));
        On(member.submitMsgButton, member, "isSubmitMsg");
        On(member.submitMsgButton, members, "SubmitMsgLabel", new EventDelegate.Parameter(member, null));
        member.msgLabelInput.label = member.msgLabel;

        KnightsApplyListPage applies = Player.Add<KnightsApplyListPage>(group.applyList);
        applies.scrollbar.onChange.Add(new EventDelegate(applies, "OnScrollbarValueChange"));
        KnightsApplyCard apply = Prefab<KnightsApplyCard>(applies.applyCardPrefab);
        On(apply.gameObject, applies, "SelectCard", new EventDelegate.Parameter(apply.gameObject, null));
        apply.checkBox.checkMark.SetActive(false);
        On(Child<UIButton>(applies, "selectAllButton").gameObject, applies, "SelectAll");
        On(Child<UIButton>(applies, "agreeButton").gameObject, applies, "Agree");
        On(Child<UIButton>(applies, "declineButton").gameObject, applies, "Decline");

        KnightsChatRoomPage chat = Player.Add<KnightsChatRoomPage>(group.chatRoom);
        chat.InputBox.label = Child<UILabel>(chat.InputBox, "Label");
        chat.InputBox.characterLimit = 100;
        On(Child<UIButton>(chat, "sendButton").gameObject, chat, "SendMsg");
        foreach (GameObject prefab in new[] { chat.ChatCardPrefab, chat.ChatMyCard })
        {
            FriendCard card = Prefab<FriendCard>(prefab);
            On(card.gameObject, chat, "MakeFriend", new EventDelegate.Parameter(card.gameObject, null));
        }
        Buildings(build);
        Dungeon(root, dungeon, home);
    }

    /// <summary>
    /// The dungeon page: the card prefabs of its lists (zones, damage ranking, reward records and
    /// queue, each zone's rewards with five slots), its parts closed as the prefab has them, its
    /// buttons (rankButton, rewardButton, recordButton, infoButton, each part's closeButton; on the
    /// team list teamBackButton, questInfoButton, goButton and the team tabs tabA to tabC, each
    /// choosing its team on the SecondTabSwitcher and showing it), and the team list's six cards,
    /// each a place of the team that a click fills from the unit list ("/selectknightlist/", opened
    /// over the page, whose zones stay behind it); the knight team's stage preview
    /// (BaseLobbyMode.questKnightInfoPageURL) with its six cards.
    /// </summary>
    static void Dungeon(GameObject root, KnightDungeonPage dungeon, HomePage home)
    {
        dungeon.fullVerWebView = Wire(dungeon.fullVerWebView, home.fullVerWebView);
        Prefab<UIKnightDungeonZoneInfo>(dungeon.dungeonObj);
        Prefab<UIKnightDungeonDamageInfo>(dungeon.DamageBasicObj);
        Prefab<UIKnightDungeonRewardQueue>(dungeon.RewardQueueObj);
        Prefab<UIKnightRecObj>(dungeon.RewardRecordObj);
        UIKnightDungeonRewards rewards = Prefab<UIKnightDungeonRewards>(dungeon.RewardBasicObj);
        rewards.rewardObjs = new GameObject[5];
        for (int i = 0; i < 5; i++) rewards.rewardObjs[i] = Child<UIKnightDungeonRewardInfo>(rewards.rewardGrid, "reward" + i).gameObject;

        foreach (GameObject part in new[] { dungeon.DamageRankPage, dungeon.RewardPage, dungeon.RewardQueuePage, dungeon.RewardRecordPage, dungeon.DungeonPage, dungeon.teamListPage, dungeon.teamListRightPage })
            part.SetActive(false);
        On(Child<UIButton>(dungeon.basicPage.transform, "rankButton").gameObject, dungeon, "OpenDamageRankPage");
        On(Child<UIButton>(dungeon.basicPage.transform, "rewardButton").gameObject, dungeon, "OpenRewardPage");
        On(Child<UIButton>(dungeon.basicPage.transform, "recordButton").gameObject, dungeon, "OpenRewardRecordPage");
        On(Child<UIButton>(dungeon.basicPage.transform, "infoButton").gameObject, dungeon, "OpenDungeonInfo");
        On(Child<UIButton>(dungeon.DamageRankPage.transform, "closeButton").gameObject, dungeon, "CloseDamageRankPage");
        On(Child<UIButton>(dungeon.RewardPage.transform, "closeButton").gameObject, dungeon, "CloseRewardPage");
        On(Child<UIButton>(dungeon.RewardQueuePage.transform, "closeButton").gameObject, dungeon, "CloseRewardQueuePage");
        On(Child<UIButton>(dungeon.RewardRecordPage.transform, "closeButton").gameObject, dungeon, "CloseRewardRecordPage");
        On(Child<UIButton>(dungeon.DungeonPage.transform, "closeButton").gameObject, dungeon, "CloseDungeonInfo");
        On(Child<UIButton>(dungeon.teamListRightPage.transform, "teamBackButton").gameObject, dungeon, "CloseTeamList");
        On(Child<UIButton>(dungeon.teamListRightPage.transform, "questInfoButton").gameObject, dungeon, "clickQuestInfoPage");
        On(Child<UIButton>(dungeon.teamListRightPage.transform, "goButton").gameObject, dungeon, "GoStage");

        SecondTabSwitcher teams = Player.Add<SecondTabSwitcher>(dungeon.gameObject);
        foreach (string t in new[] { "A", "B", "C" })
        {
            GameObject tab = Child<UIButton>(dungeon.teamListRightPage.transform, "tab" + t).gameObject;
            On(tab, teams, "selectTab" + t);
            On(tab, dungeon, "OpenTeamList");
        }

        ShareKnightTeamListPage team = Player.Add<ShareKnightTeamListPage>(dungeon.teamListPage);
        dungeon.shareKnightTeamListPage = Wire(dungeon.shareKnightTeamListPage, team);
        SelectKnightListPage select = Page<SelectKnightListPage>(root, "SelectKnightListPage", "/selectknightlist/");
        dungeon.UnitListPage = Wire(dungeon.UnitListPage, select);
        select.backButton.location = select;
        UnitsCard unit = Prefab<UnitsCard>(select.unitCardPrefab);
        On(unit.gameObject, select, "SelectUnit", new EventDelegate.Parameter(unit, null));
        team.teammateCards = new List<UnitsCard>();
        for (int i = 0; i < 6; i++)
        {
            UnitsCard card = Child<UnitsCard>(team, "teammate" + i);
            On(card.gameObject, dungeon, "SelectTeammate", new EventDelegate.Parameter(card, null));
            Go(card.gameObject, null, select.URL);
            team.teammateCards.Add(card);
        }

        QuestKnightInfoPage preview = Page<QuestKnightInfoPage>(root, "QuestKnightInfoPage", BaseLobbyMode.questKnightInfoPageURL);
        dungeon.questInfoPage = Wire(dungeon.questInfoPage, preview);
        Prefab<MapCellObject>(preview.mapCellObjPrefab);
        preview.teammatesList = new List<UnitsCard>();
        for (int i = 0; i < 6; i++) preview.teammatesList.Add(Child<UnitsCard>(preview.teammatesGrid, "teammate" + i));
    }

    /// <summary>
    /// The buildings page: its category tabs (the first, "000", for all; each hands its highlight and
    /// its name to OnClickTab), the building card with its three info labels (the current effect shown
    /// first) and its donate button, the donation page (closed; committing closes it) with its three
    /// material slots named "0" to "2", and the reward panel (closed; a click closes it).
    /// </summary>
    static void Buildings(KnightsBuildPage build)
    {
        build.tabButtons = new List<UIButton>();
        build.tabLabels = new List<UILabel>();
        for (int i = 0; i < 5; i++)
        {
            UIButton tab = Child<UIButton>(build.tabGrid, i == 0 ? "000" : "tab" + i);
            build.tabLabels.Add(Child<UILabel>(tab, "Label"));
            GameObject mark = Child<UISprite>(tab, "activeMark").gameObject;
            mark.SetActive(false);
            On(tab.gameObject, build, "OnClickTab", new EventDelegate.Parameter(mark, null), new EventDelegate.Parameter(tab, "name"));
            build.tabButtons.Add(tab);
        }
        KnightsBuildingCard card = Prefab<KnightsBuildingCard>(build.knightsBuildingPrefab);
        card.buildingInfoLabel = new List<UILabel> { Child<UILabel>(card, "effectLabel"), Child<UILabel>(card, "nextEffectLabel"), Child<UILabel>(card, "materialLabel") };
        card.buildingInfoLabel[1].gameObject.SetActive(false);
        card.buildingInfoLabel[2].gameObject.SetActive(false);
        On(card.donateButton.gameObject, build, "OpenHelpGuildBuildPage", new EventDelegate.Parameter(card, null));

        HelpGuildBuildPage help = build.helpGuildBuildPage;
        help.gameObject.SetActive(false);
        help.nameLabel = new List<UILabel>();
        help.UseLabel = new List<UILabel>();
        help.useObject = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            GameObject slot = new GameObject(i.ToString());
            slot.transform.parent = help.transform;
            help.useObject.Add(slot);
            help.nameLabel.Add(Child<UILabel>(slot.transform, "nameLabel"));
            help.UseLabel.Add(Child<UILabel>(slot.transform, "useLabel"));
            On(Child<UIButton>(slot.transform, "upButton").gameObject, help, "AmountUp", new EventDelegate.Parameter(slot, "name"));
            On(Child<UIButton>(slot.transform, "downButton").gameObject, help, "AmountDown", new EventDelegate.Parameter(slot, "name"));
            On(Child<UIButton>(slot.transform, "maxButton").gameObject, help, "SetUseMax", new EventDelegate.Parameter(slot, "name"));
        }
        On(Child<UIButton>(help, "commitButton").gameObject, build, "OnHelpGuildBuild", new EventDelegate.Parameter(help, null));
        On(help.transform.Find("commitButton").gameObject, help, "Cancel");
        On(Child<UIButton>(help, "cancelButton").gameObject, help, "Cancel");
        build.getItemPanel.gameObject.SetActive(false);
        build.getItemPanelControll.SetActive(false);
        On(build.getItemPanel.gameObject, build.getItemPanel, "Close");
    }

    /// <summary>A card prefab (not in the scene, so inactive) with its component.</summary>
    static T Prefab<T>(GameObject prefab) where T : Component
    {
        prefab.SetActive(false);
        return Player.Add<T>(prefab);
    }

    /// <summary>A button that also closes that page (through a ButtonController of its own, under the button).</summary>
    static void Closer(GameObject button, UIFramePage page)
    {
        ButtonController close = Child<ButtonController>(button.transform, "close" + page.name);
        close.location = page;
        On(button, close, "CloseSelf");
    }

    /// <summary>A guild card prefab (not in the scene, so inactive).</summary>
    static KnightsInfoCard Card(GameObject prefab)
    {
        prefab.SetActive(false);
        return Player.Add<KnightsInfoCard>(prefab);
    }

    /// <summary>
    /// A guild list's search button and search dialog (closed, its name input counting characters),
    /// its sort button (to the sorting page's guild keys) and its scroll bar (paging at the end).
    /// </summary>
    static void Lists(UIFramePage page, GuildSearchPage search, ButtonController sort, UIScrollBar scrollbar)
    {
        search.gameObject.SetActive(false);
        Counter(search.nameInput);
        On(Child<UIButton>(page, "searchButton").gameObject, page, "OpenGuildSearchPage");
        sort.location = null;
        sort.goURL = BaseLobbyMode.sortingPageURL + "/guilds";
        On(sort.gameObject, page, "Sorting");
        scrollbar.onChange.Add(new EventDelegate(page, "OnScrollbarValueChange"));
    }

    /// <summary>Points a field at the scene's own object in place of its blank placeholder, which goes.</summary>
    static T Wire<T>(T placeholder, T real) where T : Component
    {
        UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
        return real;
    }

    /// <summary>The input's character count (InputTextNum), following what is typed.</summary>
    static void Counter(UIInput input)
    {
        input.onChange.Add(new EventDelegate(input.GetComponent<InputTextNum>() ?? Player.Add<InputTextNum>(input.gameObject), "UpdateDisplay"));
    }

    /// <summary>A button whose ButtonController closes location and goes to url when clicked.</summary>
    static void Go(GameObject button, UIFramePage location, string url)
    {
        ButtonController go = button.GetComponent<ButtonController>() ?? Player.Add<ButtonController>(button);
        go.location = location;
        go.goURL = url;
        On(button, go, "OnIconClick");
    }

    /// <summary>A button that calls the target's method (with those arguments) when clicked.</summary>
    static void On(GameObject button, MonoBehaviour target, string method, params EventDelegate.Parameter[] args)
    {
        UIButton b = button.GetComponent<UIButton>() ?? Player.Add<UIButton>(button);
        b.onClick.Add(new EventDelegate(target, method) { parameters = args });
    }

    static T Page<T>(GameObject root, string name, string url) where T : UIFramePage
    {
        GameObject go = new GameObject(name);
        go.transform.parent = root.transform;
        go.SetActive(false);
        T page = Player.Add<T>(go);
        page.URL = url;
        return page;
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return Player.Add<T>(go);
    }

    /// <summary>The key buttons of a sorting list, named after their keys, each with its label and sprite.</summary>
    static List<UIButton> Keys(UISortingPage page, UIGrid grid, params string[] keys)
    {
        List<UIButton> buttons = new List<UIButton>();
        foreach (string key in keys)
        {
            UIButton b = Child<UIButton>(grid, key);
            Child<UILabel>(b, "Label").text = key;
            Child<UISprite>(b, "Background");
            On(b.gameObject, page, "SelectSortKey", new EventDelegate.Parameter(b, null));
            buttons.Add(b);
        }
        return buttons;
    }

    /// <summary>Filter buttons for the values from..to, each with its FilterBtnValue and sprite, a click handing the value to the page (a rarity or a type value).</summary>
    static List<UIButton> Filters(UIFilterPage page, Component parent, string name, int from, int to, Action<FilterBtnValue, int> value)
    {
        List<UIButton> buttons = new List<UIButton>();
        for (int i = from; i <= to; i++)
        {
            UIButton b = Child<UIButton>(parent, name + i);
            FilterBtnValue v = b.gameObject.AddComponent<FilterBtnValue>();
            value(v, i);
            Child<UISprite>(b, "Background");
            On(b.gameObject, page, name == "Rare" ? "OnClickRareButton" : "OnClickValueButton", new EventDelegate.Parameter(v, null));
            buttons.Add(b);
        }
        return buttons;
    }

    /// <summary>A page's back button: to the home page, closing the page, also on the back key.</summary>
    static ButtonController BackButton(UIFramePage page)
    {
        ButtonController back = Child<ButtonController>(page, "BackButton");
        back.location = page;
        Set(back, "useBackKey", true);
        On(back.gameObject, back, "OnIconClick");
        return back;
    }

    static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    /// <summary>Sets a serialized private field, as the scene would.</summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// The battle: StageMode (its menus, buff views and tip closed, as the scene holds them), the
    /// SceneController with its panel and camera, the map, the holder of the battle's passing things
    /// and the boards of the battle's UI: the skill's name, the combo total, the passive skills, the
    /// units' lines and the thumbnails of the player's units.
    /// </summary>
    static void Stage()
    {
        Player.Add<SceneController>(new GameObject("SceneController"));
        Player.Add<MapContainer>(new GameObject("Map"));
        Player.Add<TrashMan>(new GameObject("TrashMan"));
        BattleUI();
        StageMode stage = Player.Add<StageMode>(new GameObject("StageMode"));
        stage.UIMenuObject.SetActive(false);
        stage.UIBuffViewObject.SetActive(false);
        stage.UIBuffRelationObject.SetActive(false);
        stage.Tips.gameObject.SetActive(false);
    }

    /// <summary>The boards of the battle's UI, under "BattleUI".</summary>
    static void BattleUI()
    {
        GameObject ui = new GameObject("BattleUI");
        foreach (Type board in new[] { typeof(SkillBoard), typeof(TotalComboPanel), typeof(UIPSkillPanel), typeof(LineScript), typeof(BattleThumbnail) })
        {
            GameObject go = new GameObject(board.Name);
            go.transform.parent = ui.transform;
            Player.Add(go, board);
        }
    }

    /// <summary>The guild arena: KightsGuildArenaMode and its screen (GVGbasicPage).</summary>
    static void GuildArena()
    {
        Player.Add<KightsGuildArenaMode>(new GameObject("GuildArena"));
    }

    /// <summary>The battle's result, loaded with the battle: "UIBattleResultScene" with its StageClearPanel.</summary>
    static void BattleResult()
    {
        Player.Add<StageClearPanel>(new GameObject("UIBattleResultScene"));
    }

    /// <summary>
    /// The stage preview editor: the battle's parts as in Stage (ScenePreviewController in place of
    /// the SceneController), the preview's map
    /// (MapPreviewContainer, under "TileRoot"), the select tiles' root and StagePreviewMode with its
    /// menus closed, its map mode's panel shown (decor and setting panels closed), its message panel
    /// ("MsgPanel") and the edit panel that takes the new file's settings ("EditPanel") from the
    /// new-area panel (NewPanelPrefab: its inputs with their first values, create and cancel).
    /// </summary>
    static void StagePreview()
    {
        Player.Add<ScenePreviewController>(new GameObject("SceneController"));
        Player.Add<MapContainer>(new GameObject("Map"));
        Player.Add<MapPreviewContainer>(new GameObject("MapPreview")).TileRoot = new GameObject("TileRoot").transform;
        new GameObject("SelectTileRoot");
        Player.Add<TrashMan>(new GameObject("TrashMan"));
        BattleUI();
        StagePreviewMode mode = Player.Add<StagePreviewMode>(new GameObject("StagePreviewMode"));
        foreach (GameObject closed in new[] { mode.UIMenuObject, mode.UIBuffViewObject, mode.UIBuffRelationObject, mode.Tips.gameObject, mode.decorModelist, mode.settingModelist })
            closed.SetActive(false);
        mode.msgPanel.name = "MsgPanel";
        mode.msgPanel.alpha = 0f;
        new GameObject("EditPanel").transform.parent = mode.transform;
        string[][] inputs = { new[] { "namePanel", "New" }, new[] { "themePanel", "Village" }, new[] { "levelPanel", "1" },
            new[] { "numsPanel", "1" }, new[] { "widthPanel", "4" }, new[] { "heightPanel", "4" } };
        foreach (string[] input in inputs)
            Child<UIInput>(mode.NewPanelPrefab.transform, input[0]).value = input[1];
        Child<UIButton>(mode.NewPanelPrefab.transform, "createButton");
        Child<UIButton>(mode.NewPanelPrefab.transform, "cancelButton");
    }

    /// <summary>
    /// The unit preview: PreviewMode with its model root, the weapon list (closed, its tick off) and
    /// the skill list, each a list of entries made from an item prefab, and the unit chooser.
    /// </summary>
    static void UnitPreview()
    {
        PreviewMode mode = Player.Add<PreviewMode>(new GameObject("PreviewMode"));
        Player.Add<WeaponList>(mode.WeaponPanel);
        Player.Add<SkillPreviewPanel>(mode.SkillPanel);
        mode.WeaponPanel.SetActive(false);
        mode.WeaponChecked.gameObject.SetActive(false);
    }

    /// <summary>
    /// The event editor: EventEditor with its file list (the search's results, "skillPanel") and the
    /// script's line list ("dialogPanel", each line a DialogCard), both made from item prefabs; the
    /// search input looks for files as it is typed into; no preview (em) until a file is opened.
    /// </summary>
    static void EventEditorScene()
    {
        EventEditor editor = Player.Add<EventEditor>(new GameObject("EventEditor"));
        editor.InputSearch.onChange.Add(new EventDelegate(editor, "onSearchChange"));
        Player.Add<FileList>(editor.skillPanel).itemPrefab.SetActive(false);
        DialogListPanel dialogs = Player.Add<DialogListPanel>(editor.dialogPanel);
        Player.Add<DialogCard>(dialogs.itemPrefab);
        dialogs.itemPrefab.SetActive(false);
        UnityEngine.Object.Destroy(editor.em.gameObject);
        editor.em = null;
    }

    /// <summary>
    /// Components whose screens come with later parts, each on a bare object: a blinking caption
    /// (TwinkLabel) and a tile shifting as pseudo-parallax (ShiftTile).
    /// </summary>
    static void Widgets()
    {
        GameObject caption = new GameObject("Caption");
        Player.Add<UILabel>(caption).text = "touch";
        Player.Add<TwinkLabel>(caption).Speed = 2f;
        Player.Add<ShiftTile>(new GameObject("Tile"));
    }
}
