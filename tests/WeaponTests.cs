/*
 * xUnit tests that drive the game client through a Run harness and check both the screens and the
 * server state behind them. Each Run is fed command strings through Do: call a member, click an
 * object by name or path, run a number, or show a subtree, whose text dump is what Do returns.
 * Holds reads the server's data by a dotted path as JSON text, Calls counts the requests of one
 * kind that reached the server, and Log gathers the warnings. Weapons and Detail build the usual
 * starting screens, and Cards reduces the weapon grid's dump to a short string that the asserts
 * compare.
 */
using System.Collections;
using Xunit;

/// <summary>The backpack, item use, the weapon detail and equip pages, and the weapon rules.</summary>
public class WeaponTests
{
    /// <summary>
    /// The click that confirms an open tip page; a flow with two confirmations, such as enchanting,
    /// sends it twice.
    /// </summary>
    const string Tip = "click tipOkButton";

    /// <summary>The lobby, then the backpack's weapons tab.</summary>
    static Run Weapons()
    {
        // Each test gets its own Run, so no server state carries over between tests.
        Run run = new Run();
        run.ToLobby();
        run.Do("call UIFrameManager.GoURL /backpackpage/", "run 1", "call TabPage.openTabC", "run 1");
        // The first opening of tab C plays the clickable lines that the tutorial test checks, so
        // ClickThrough follows before anything else is clicked on the list.
        run.ClickThrough();
        return run;
    }

    /// <summary>From the weapons tab, the detail page of the first card's weapon (W001, the level 5 iron sword).</summary>
    static Run Detail()
    {
        Run run = Weapons();
        // A bare clone name hits the first match; later tests use a "#2" suffix to reach the
        // second.
        run.Do("click WeaponCard(Clone)", "run 1");
        return run;
    }

    /// <summary>The weapons of the grid's cards, in order, by their icons and levels.</summary>
    static string Cards(Run run)
    {
        string shown = run.Do("show BackpackWeaponPage/recycleScrollView/recycleGrid");
        System.Text.StringBuilder cards = new System.Text.StringBuilder();
        // Each match runs from one IconSprite to the nearest LvLabel without crossing another
        // IconSprite, so a card with no level can't borrow the next card's; Singleline lets the
        // dot cross the dump's newlines. For example, an "iron_sword" icon followed by a "Lv.5"
        // label becomes "iron_sword 5;".
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(shown, "IconSprite \\[UISprite \"(\\w+)\"\\](?:(?!IconSprite).)*?LvLabel \\[UILabel \"Lv.(\\d+)\"\\]", System.Text.RegularExpressions.RegexOptions.Singleline))
            cards.Append(m.Groups[1].Value).Append(' ').Append(m.Groups[2].Value).Append(';');
        // An empty grid gives an empty string; the count of ';' is the count of cards, which the
        // scroll test relies on.
        return cards.ToString();
    }

    [Fact]
    public void BackpackTabsListTheSkillsItemsAndWeaponsOwned()
    {
        using (Run run = Weapons())
        {
            Assert.Equal("iron_sword 5;iron_mace 1;iron_sword 3;", Cards(run));
            // The limit label reads count/limit; the equip test shows it as 5/25 after the sword
            // is equipped and one purchase adds 5 slots.
            Assert.Contains("weaponLimitLabel [UILabel \"6/20\"]", run.Do("show BackpackWeaponPage"));
            string skills = run.Do("call TabPage.openTabA", "run 1", "show BackpackSkillPage");
            // The exact indentation is part of the match, so the card's three rows must sit in
            // this order at this depth.
            Assert.Contains("IconSprite [UISprite \"skill_icon_0\"]\n        NameLabel [UILabel \"\"]\n        NumLabel [UILabel \"x2\"]", skills);
            Assert.DoesNotContain("skill_icon_1", skills);
            Assert.Contains("skill_icon_2", run.Do("call BackpackPage.selectTabB", "show BackpackSkillPage"));
            string items = run.Do("call TabPage.openTabB", "run 1", "show BackpackItemPage/TheGrid");
            Assert.Contains("NameLabel [UILabel \"AP Potion\"]", items);
            Assert.Contains("NameLabel [UILabel \"Iron Ore\"]", items);
            // The side panel is filled with the first item without any click.
            Assert.Contains("backpackNameLabel [UILabel \"AP Potion\"]", run.Do("show SwitchContentPage"));
            // The items have no sorting nor filter: their buttons open nothing.
            string none = run.Do("click BackpackItemPage/sortBtn", "click BackpackItemPage/filterBtn", "run 1", "show");
            Assert.DoesNotContain("Exception", none);
            Assert.DoesNotContain("FilterPage [", none);
            Assert.DoesNotContain("SortingPage [", none);
        }
    }

    [Fact]
    public void WeaponsTutorialPlaysItsLinesByClicksTheFirstTimeOnly()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            // Only the first opening of the weapons tab plays these lines.
            string shown = run.Do("call UIFrameManager.GoURL /backpackpage/", "run 1", "call TabPage.openTabC", "run 1", "show EventMode2(Clone)");
            Assert.Contains("MessageInput [UIInput \"These are your weapons. Click one to see it.\"]", shown);
            // The back key is off while it plays.
            Assert.Contains("BackpackWeaponPage [", run.Do("call Keyboard.Press Escape", "run 1", "show BackpackWeaponPage"));
            // Each click moves to the next line; the second click ends the tutorial, leaving no
            // EventMode2 object.
            Assert.Contains("A unit's equipment page", run.Do("click EventMode2(Clone)", "show EventMode2(Clone)"));
            Assert.Contains("no active object", run.Do("click EventMode2(Clone)", "run 0.1", "show EventMode2(Clone)"));
            // Opening tab A and then tab C again doesn't replay it.
            Assert.Contains("no active object", run.Do("call TabPage.openTabA", "run 1", "call TabPage.openTabC", "run 1", "show EventMode2(Clone)"));
        }
    }

    [Fact]
    public void SortingAndFilterPagesResortAndNarrowTheWeaponList()
    {
        using (Run run = Weapons())
        {
            // Sorting by level puts the highest first: 5, 3, 1.
            run.Do("click BackpackWeaponPage/sortBtn", "run 1", "click WeaponGrid/Level", "run 1");
            Assert.Equal("iron_sword 5;iron_sword 3;iron_mace 1;", Cards(run));
            Assert.Contains("sortKeyLabel [UILabel \"Lv\"]", run.Do("show BackpackWeaponPage"));
            // Back from the sorting page closes it over the list beneath, not going to the home page.
            string shown = run.Do("call UIFrameManager.CloseURL /homepage", "click BackpackWeaponPage/sortBtn", "run 1", "click SortingPage/BackButton", "run 1", "show");
            Assert.Contains("BackpackWeaponPage [BackpackPage]", shown);
            Assert.DoesNotContain("SortingPage [", shown);
            Assert.DoesNotContain("HomePage [", shown);
            Assert.DoesNotContain("ConnectingPage", shown);
            run.Do("click BackpackWeaponPage/sortBtn", "run 1", "click WeaponGrid/Rare", "run 1");
            Assert.Equal("iron_mace 1;iron_sword 5;iron_sword 3;", Cards(run));
            string filter = run.Do("click BackpackWeaponPage/filterBtn", "run 1", "show FilterPage/forWeaponType");
            // Only the types of the tab's label (with shield: sword 11, mace 12) are offered.
            Assert.Contains("WeaponType1 [UIButton, FilterBtnValue]", filter);
            Assert.DoesNotContain("WeaponType2", filter);
            run.Do("click FilterPage/Rare1");
            // Rare1 narrows the list to the mace alone, and the fbState sprite marks that a filter
            // is on.
            Assert.Equal("iron_mace 1;", Cards(run));
            Assert.Contains("filteringSprite [UISprite]", run.Do("show BackpackWeaponPage/fbState"));
            // A second click on Rare1 turns it off; WeaponType1 then leaves only the two swords.
            run.Do("click FilterPage/Rare1", "click WeaponType1");
            Assert.Equal("iron_sword 5;iron_sword 3;", Cards(run));
        }
    }

    [Fact]
    public void RecycleGridKeepsFortyCardsAndRebindsThemAsTheListScrolls()
    {
        using (Run run = new Run())
        {
            // The server's weapon list is changed before ToLobby, so the client loads all 48
            // weapons when it logs in.
            IList weapons = (IList)run.Server.State["users"][0]["weapons"];
            // The parser is found through the assembly of the list's own element type, so the
            // added entries are the same JSON type as the weapons already there.
            System.Reflection.MethodInfo parse = System.Array.Find(weapons[0].GetType().Assembly.GetType("LitJson.JsonMapper").GetMethods(),
                m => m.Name == "ToObject" && !m.IsGenericMethod && m.GetParameters()[0].ParameterType == typeof(string));
            // The loop adds uuids X0 to X44 with id 102 and levels 100 to 144; id 102 shows as
            // iron_mace.
            for (int i = 0; i < 45; i++)
                weapons.Add(parse.Invoke(null, new object[] { "{\"uuid\":\"X" + i + "\",\"id\":102,\"lv\":" + (100 + i) + ",\"reform\":[],\"enchant\":[]}" }));
            run.ToLobby();
            run.Do("call UIFrameManager.GoURL /backpackpage/", "run 1", "call TabPage.openTabC", "run 1");
            run.ClickThrough();
            string cards = Cards(run);
            Assert.Equal(40, cards.Split(';').Length - 1);
            // Only 40 card objects exist: the three owned weapons plus levels 100 to 136 (37
            // cards) make 40.
            Assert.StartsWith("iron_sword 5;iron_mace 1;iron_sword 3;iron_mace 100;", cards);
            Assert.EndsWith("iron_mace 136;", cards);
            // Scrolled to the end, the 40 cards show the last 40 of the 48 weapons.
            cards = run.Do("call UIRecycleScrollView.SetDragAmount 0 1 False", "run 0.1") + Cards(run);
            Assert.Equal(40, cards.Split(';').Length - 1);
            Assert.StartsWith("iron_mace 105;", cards);
            Assert.EndsWith("iron_mace 144;", cards);
            Assert.StartsWith("iron_sword 5;", run.Do("call UIRecycleScrollView.ResetPosition", "run 0.1") + Cards(run));
        }
    }

    [Fact]
    public void AnAPPotionChosenInTheBackpackIsUsedAPRisesAndTheCountFalls()
    {
        using (Run run = Weapons())
        {
            string shown = run.Do("call TabPage.openTabB", "run 1", "show SwitchContentPage");
            Assert.Contains("bgSprite [UISprite \"board_00\"]", shown);
            Assert.Contains("apLabel [UILabel \"AP 30/34\"]", shown);
            // The second card is chosen first, so the potion has to be chosen again before use,
            // and use then acts on that later choice.
            shown = run.Do("click ItemCard(Clone)#2", "click ItemCard(Clone)", "click useButton", "run 1", "show SwitchContentPage");
            // 30 + 20 = 50 AP, so a potion can raise AP past the maximum of 34.
            Assert.Contains("apLabel [UILabel \"AP 50/34\"]", shown);
            Assert.Contains("backpackNumLabel [UILabel \"x2\"]", shown);
            // The server keeps AP as a JSON string, so the quotes are part of the expected value.
            Assert.Equal("\"50\"", run.Holds("users.0.AP"));
            Assert.Equal("{\"id\":1,\"num\":2}", run.Holds("users.0.items.0"));
            // Iron ore has no effect: the server refuses it and the player is told.
            run.Do("call SwitchContentPage.SetupBackpackContent 2 Item BackpackItemPage", "call SwitchContentPage.UseBackpackItem", "run 1");
            Assert.Contains("messageLabel [UILabel \"This item can't be used here.\"]", run.Do("show MessageBox"));
            Assert.Equal("{\"id\":2,\"num\":10}", run.Holds("users.0.items.1"));
        }
    }

    [Fact]
    public void WeaponDetailShowsTheStatsAndEachChangeTheServerMakes()
    {
        using (Run run = Detail())
        {
            string shown = run.Do("show WeaponDetailPage");
            Assert.Contains("NameLabel [UILabel \"Iron Sword\"]", shown);
            // The label shows the total and then the base in parentheses; the two match while no
            // reform or enchant applies.
            Assert.Contains("AttributeNum0 [UILabel \"24  (24)\"]", shown);
            Assert.Contains("expNumLabel [UILabel \"20/50\"]", shown);
            // Reform the first slot on attack: 500 gold and an iron ore; attack +5%.
            run.Do("click reformTab");
            run.ClickThrough();
            shown = run.Do("click attr1Button", "show tipPage");
            // The cost label shows held/needed: 5000 gold held, 500 needed.
            Assert.Contains("CostNum0 [UILabel \"5000/500\"]", shown);
            run.Do(Tip, "run 1", "click statusTab");
            // Five percent of 24 is 1.2, shown as +1, giving 25.
            Assert.Contains("AttributeNum0 [UILabel \"[FFD78E]25[-]  (24[FFABAB]+1[-])\"]", run.Do("show StatusPage"));
            Assert.Equal("[0]", run.Holds("users.0.weapons.0.reform"));
            // 5000 - 500 = 4500, and the reset below costs a further 1000, leaving 3500.
            Assert.Equal("4500", run.Holds("users.0.gold"));
            // Reset the reforms for 1000 gold.
            run.Do("click reformTab", "click resetAllReformButton", Tip, "run 1");
            Assert.Equal("[]", run.Holds("users.0.weapons.0.reform"));
            Assert.Equal("3500", run.Holds("users.0.gold"));
            // Enchant: the mithril is missing, so 30 gems pay for it; the new enchant is kept.
            run.Do("click enchantTab");
            run.ClickThrough();
            // The first Tip confirms the cost; the second clears the next tip, leaving the tip
            // page with the new enchant and its keep choice.
            run.Do("click Enchant0/button", Tip, "run 1", Tip, "run 1");
            shown = run.Do("show tipPage");
            Assert.Contains("tipEnchantAttrNewLabel [UILabel \"Defence +5\"]", shown);
            Assert.DoesNotContain("tipContentLabel", shown);
            run.Do("click keepButton", "run 1");
            Assert.Contains("valueLabel [UILabel \"Defence +5\"]", run.Do("show EnchantPage/Enchant0"));
            // The server stores type 4 with value 5, which the page shows as "Defence +5"; the
            // gems fall from 50 to 20 for the missing mithril.
            Assert.Equal("{\"type\":4,\"value\":5}", run.Holds("users.0.weapons.0.enchant.0"));
            Assert.Equal("20", run.Holds("users.0.gem"));
            // Lock and unlock, then equip on the knight: the owner shows and the weapon leaves the bag.
            Assert.Contains("lock_on", run.Do("click lockPic", "run 1", "show lockPic"));
            Assert.Equal("true", run.Holds("users.0.weapons.0.locked"));
            Assert.Contains("lock_off", run.Do("click lockPic", "run 1", "show lockPic"));
            Assert.Equal("false", run.Holds("users.0.weapons.0.locked"));
            run.Do("click ownerButton", "click Unit2001", "run 1");
            Assert.Contains("ownerLabel [UILabel \"Owner:Knight\"]", run.Do("show WeaponDetailPage"));
            // Equipment is kept per unit id and slot; the sword sits in slot 1 of unit 2001.
            Assert.Contains("\"uuid\":\"W001\"", run.Holds("users.0.equipments.2001.1"));
        }
    }

    [Fact]
    public void LeavingTheDetailPageByButtonOrBackKeyReturnsToTheStoredBackURL()
    {
        using (Run run = Detail())
        {
            string shown = run.Do("click WeaponDetailPage/backButton", "run 1", "show");
            Assert.DoesNotContain("WeaponDetailPage [", shown);
            Assert.Contains("BackpackWeaponPage [BackpackPage]", shown);
            Assert.Equal("iron_sword 5;iron_mace 1;iron_sword 3;", Cards(run));
            // The back key does the same.
            shown = run.Do("call BackpackPage.clickWeaponDetail WeaponCard(Clone)", "run 1", "call Keyboard.Press Escape", "run 1", "show");
            Assert.DoesNotContain("WeaponDetailPage [", shown);
            Assert.Contains("BackpackWeaponPage [BackpackPage]", shown);
        }
    }

    [Fact]
    public void CostsAreMaterialsOrGemsForTheMissingShareAndTooFewRefuse()
    {
        using (Run run = Detail())
        {
            // The enchant's mithril (1 of 1 missing) is 30 gems; the gold is there.
            run.Do("call WeaponDetailPage.SetUpEnchant");
            run.ClickThrough();
            run.Do("call WeaponDetailPage.ClickEnchantButton 0", Tip, "run 1");
            // The label shows 50 gems held against 30 needed.
            Assert.Contains("CostNum0 [UILabel \"50/30\"]", run.Do("show tipPage"));
            // Declined: the slot had no enchant, so none is left and the stats gain no row.
            run.Do(Tip, "run 1", "call WeaponDetailPage.enchantTipNo", "run 1");
            // The cost is paid even though the result is declined: 5000 - 300 = 4700 gold and 50 -
            // 30 = 20 gems.
            Assert.Equal("4700", run.Holds("users.0.gold"));
            Assert.Equal("20", run.Holds("users.0.gem"));
            Assert.Equal("[]", run.Holds("users.0.weapons.0.enchant"));
            Assert.DoesNotContain("AttributeType3", run.Do("call WeaponDetailPage.SetUpStatus", "show StatusPage"));
            run.Do("call WeaponDetailPage.SetUpEnchant");
            // 20 gems are too few for a second one: the player is told, the server not asked.
            run.Do("call WeaponDetailPage.ClickEnchantButton 0", Tip, "run 1", Tip, "run 1");
            Assert.Contains("messageLabel [UILabel \"Not enough gems.\"]", run.Do("show MessageBox"));
            // The one EnchantWeapon call is the first enchant, so the refused try never reaches
            // the server.
            Assert.Equal(1, run.Calls("EnchantWeapon"));
        }
    }

    [Fact]
    public void EquipSlotsAndWeaponSlotsHaveTheirLimits()
    {
        using (Run run = Detail())
        {
            // The knight holds the claymore: the sword takes his second and last slot.
            run.Do("call WeaponDetailPage.OnClickGoEquip", "call EquipWeaponPage.SelectUnit 2001", "run 1", "call WeaponDetailPage.CheckGoBack", "run 1");
            // The first card is opened again and its weapon is offered to the knight, whose slots
            // are now full; the message comes with no second EquipWeapon request.
            run.Do("call BackpackPage.clickWeaponDetail WeaponCard(Clone)", "run 1", "call WeaponDetailPage.OnClickGoEquip", "call EquipWeaponPage.SelectUnit 2001", "run 1");
            Assert.Contains("messageLabel [UILabel \"This unit can't equip this weapon.\"]", run.Do("show MessageBox"));
            Assert.Equal(1, run.Calls("EquipWeapon"));
            // Buying slots: 10 gems for 5 more, until the gems run out.
            run.Do("call UIFrameManager.CloseURL /equipweaponpage/", "call UIFrameManager.GoURL /backpackpage/", "run 1");
            Assert.Contains("weaponLimitLabel [UILabel \"5/25\"]", run.Do("call ClientData.weaponSystem.ExpandSlotsRequest new", "run 1", "show BackpackWeaponPage"));
            Assert.Equal("40", run.Holds("users.0.gem"));
            // Each purchase costs 10 gems and adds 5 slots: four more take the gems from 40 to 0
            // and the limit from 25 to 45.
            for (int i = 0; i < 4; i++) run.Do("call ClientData.weaponSystem.ExpandSlotsRequest new", "run 1");
            Assert.Equal("45", run.Do("call ClientData.weaponSystem.GetWeaponLimit").Trim());
            Assert.Equal("0", run.Holds("users.0.gem"));
            run.Do("call ClientData.weaponSystem.ExpandSlotsRequest new", "run 1");
            // The sixth purchase, made with no gems, sends nothing, so there are still only five
            // requests.
            Assert.Equal(5, run.Calls("ExpandSlots"));
        }
    }

    [Fact]
    public void OnlyUnitsOfTheWeaponsTypeOrItsOwnUnitsMayEquipIt()
    {
        using (Run run = Detail())
        {
            string units = run.Do("call WeaponDetailPage.OnClickGoEquip", "show EquipWeaponPage");
            Assert.Contains("Unit2001 [UnitsCard, UIRecycleScrollViewItem, UIButton]", units);
            // A unit that can't take the weapon is listed but its button is disabled.
            Assert.Contains("Unit2002 [UnitsCard, UIRecycleScrollViewItem, UIButton disabled]", units);
            Assert.Equal("True", run.Do("call ClientData.weaponSystem.CheckUnitCanEquipWeapon 2003 W006").Trim());
            Assert.Equal("False", run.Do("call ClientData.weaponSystem.CheckUnitCanEquipWeapon 2001 W006").Trim());
            Assert.Equal("False", run.Do("call ClientData.weaponSystem.CheckUnitCanEquipWeapon 2002 W001").Trim());
            run.Do("call EquipWeaponPage.SelectUnit 2002", "run 1");
            Assert.Contains("messageLabel [UILabel \"This unit can't equip this weapon.\"]", run.Do("show MessageBox"));
            // Choosing the disabled unit anyway is refused on the client, and no request goes out.
            Assert.Equal(0, run.Calls("EquipWeapon"));
        }
    }

    [Fact]
    public void RefusalsAreTheMessagesOfTheirErrorCodes()
    {
        using (Run run = Detail())
        {
            // Slot 3 of the reforms opens at level 6; the sword is level 5.
            run.Do("call WeaponDetailPage.SetUpReform");
            run.ClickThrough();
            // Three tries at reform slot 3 bring only two requests to the server, and the level
            // warning is logged.
            run.Do("call WeaponDetailPage.ClickReformButton 0 3", Tip, "run 1", "call WeaponDetailPage.ClickReformButton 0 3", Tip, "run 1", "call WeaponDetailPage.ClickReformButton 0 3", Tip, "run 1");
            Assert.Contains("[Warning] This weapon can't be reformed there yet.", run.Log);
            Assert.Equal(2, run.Calls("ReformWeapon"));
            // No enchant waits for an answer.
            run.Do("call WeaponDetailPage.enchantTipYes", "run 1");
            Assert.Contains("[Warning] No enchant to answer.", run.Log);
            // The server no longer has the sword: its refusal (-5) is shown.
            ((IList)run.Server.State["users"][0]["weapons"]).RemoveAt(0);
            run.Do("call WeaponDetailPage.ClickAllReformButton", Tip, "run 1");
            Assert.Contains("[Warning] You don't have this weapon.", run.Log);
            // A locked weapon isn't sold; an unlocked one pays its price.
            run.Do("call ClientData.weaponSystem.SellWeaponRequest new W004", "run 1");
            // W004 is locked, so the sale is stopped before any request is made.
            Assert.Equal(0, run.Calls("SellWeapon"));
            run.Do("call ClientData.weaponSystem.SellWeaponRequest new W002", "run 1");
            Assert.Contains("messageLabel [UILabel \"You got Goldx150.\"]", run.Do("show MessageBox"));
            // The 150 from the sale is added to the gold held, and the weapon leaves the server's
            // list.
            Assert.Equal("4150", run.Holds("users.0.gold"));
            Assert.DoesNotContain("W002", run.Holds("users.0.weapons"));
        }
    }
}
