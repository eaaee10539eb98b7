/*
 * Drives the lobby's unit and friend pages through a Run and checks both what each page shows and
 * what the server holds afterwards. Open brings a Run to the lobby and opens a page by URL; Cards
 * reads a list page's grid back as unit ids, Team reads the server's team, and ConfirmDismiss
 * answers the dismissal's two questions. Tests that need other starting data change
 * run.Server.State before calling Open, so the lobby loads the changed values. Actions reach the
 * pages by clicks, direct method calls and URL commands, and run.Calls counts the server calls
 * that went through.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The units: the unit lists (pick, dismiss, lock), the team, items used on a unit, promotion, friends, and their rules.</summary>
public class UnitTests
{
    /// <summary>The lobby, then the page of that URL.</summary>
    static Run Open(string url, Run run = null)
    {
        // With a Run passed in, Open reuses it and the caller's own using block disposes it;
        // otherwise the new Run is returned for the caller to dispose.
        run = run ?? new Run();
        run.ToLobby();
        // The 1 s run lets the page open and fill before the test reads it.
        run.Do("call UIFrameManager.GoURL " + url, "run 1");
        return run;
    }

    /// <summary>The units of a list page's cards, in order ("2001 2003 "), the chosen ones marked "*".</summary>
    static string Cards(Run run, string page)
    {
        string shown = run.Do("show " + page + "/TheScroll/TheGrid");
        string cards = "";
        // Each match starts at a headSprite label and, through the tempered token, stops just
        // before the next headSprite, so it spans exactly one card; Singleline lets it cross
        // lines. A card whose span holds the SelectBorder selector gets a star, giving for example
        // "1000 2001 5001* 2003 ". An empty sprite reads as -1.
        foreach (Match m in Regex.Matches(shown, "headSprite \\[UISprite \"(-?\\d+)\"\\](?:(?!headSprite).)*", RegexOptions.Singleline))
            cards += m.Groups[1].Value + (m.Value.Contains("selector [SelectBorder]") ? "*" : "") + " ";
        // Every id keeps its trailing space, so the expected strings all end in one.
        return cards;
    }

    /// <summary>The player's team as the server holds it.</summary>
    static string Team(Run run) { return run.Holds("users.0.team.t0"); }

    /// <summary>Presses OK on both questions of the dismissal.</summary>
    static void ConfirmDismiss(Run run) { run.Do("click okButton", "run 0.5", "click okButton", "run 1"); }

    [Fact]
    public void UnitListShowsTheUnitsSortedAndPicksOne()
    {
        using (Run run = Open("/editteampage/"))
        {
            Assert.Contains("unitCountLabel [UILabel \"5/50\"]", run.Do("show EditTeamPage"));
            // Slot 2 holds the archer, so the list leaves it out; the team's leader and member are marked.
            run.Do("click Slot2", "run 1");
            // Without a sort key the ids come in ascending order.
            Assert.Equal("1000 2001 2003 5001 ", Cards(run, "SelectUnitPage"));
            string shown = run.Do("show SelectUnitPage");
            Assert.Contains("IdentitySprite [UISprite \"leader\"]", shown);
            Assert.Contains("IdentitySprite [UISprite \"friend\"]", shown);
            // By attack, highest first, the team's members before the others.
            run.Do("click SelectUnitPage/sortBtn", "run 1", "click UnitGrid/Attack", "run 1");
            // 1000 and 2001 are on the team, so they lead; 5001 then comes before 2003 by attack.
            Assert.Equal("1000 2001 5001 2003 ", Cards(run, "SelectUnitPage"));
            Assert.Contains("sortKeyLabel [UILabel \"Attack\"]", run.Do("show SelectUnitPage"));
            // Grid names count from 000000, so these are the second and third cards, units 2001
            // and 5001; only the later pick stays marked.
            run.Do("click SelectUnitPage/TheScroll/TheGrid/000001", "click SelectUnitPage/TheScroll/TheGrid/000002");
            Assert.Equal("1000 2001 5001* 2003 ", Cards(run, "SelectUnitPage"));
        }
    }

    [Fact]
    public void DismissingChosenUnitsRemovesThemAndPaysTheirKP()
    {
        using (Run run = Open("/dismissunitpage/"))
        {
            // Neither the main unit (not dismissable) nor the locked soldier is offered.
            Assert.Equal("2001 2002 2003 ", Cards(run, "DismissUnitPage"));
            // Card 000002 is unit 2003, worth 80 KP.
            Assert.Contains("KPLabel [UILabel \"80 KP\"]", run.Do("show DismissUnitPage/TheScroll/TheGrid/000002"));
            run.Do("click DismissUnitPage/TheScroll/TheGrid/000002", "call SelectListPage.DismissAll");
            Assert.Contains("messageLabel [UILabel \"Dismiss the chosen units?\\nYou get 80 KP.\"]", run.Do("show MessageBox"));
            ConfirmDismiss(run);
            Assert.Equal("2001 2002 ", Cards(run, "DismissUnitPage"));
            Assert.DoesNotContain("2003", run.Holds("users.0.units"));
            // 380 is the karma held before plus the 80 KP paid for 2003.
            Assert.Equal("380", run.Holds("users.0.karma"));
        }
    }

    [Fact]
    public void LockingAndUnlockingChangeTheChosenUnits()
    {
        using (Run run = Open("/lockedunitspage/"))
        {
            // Unlike the dismissal list, the lock list keeps locked units and marks them with a
            // LockSprite; card 000003, unit 5001, starts locked.
            Assert.Equal("2001 2002 2003 5001 ", Cards(run, "LockedUnitsPage"));
            Assert.Contains("LockSprite [UISprite]", run.Do("show LockedUnitsPage/TheScroll/TheGrid/000003"));
            run.Do("click LockedUnitsPage/TheScroll/TheGrid/000002", "call SelectListPage.LockedAll", "run 1");
            // The server's list and the cards are indexed differently: card 000002, unit 2003, is
            // units.3 on the server, and card 000003, unit 5001, is units.4.
            Assert.Equal("true", run.Holds("users.0.units.3.locked"));
            Assert.Contains("LockSprite [UISprite]", run.Do("show LockedUnitsPage/TheScroll/TheGrid/000002"));
            // Locking changes no card's place in the list.
            Assert.Equal("2001 2002 2003 5001 ", Cards(run, "LockedUnitsPage"));
            run.Do("click LockedUnitsPage/TheScroll/TheGrid/000003", "call SelectListPage.UnlockedAll", "run 1");
            Assert.Equal("false", run.Holds("users.0.units.4.locked"));
            Assert.DoesNotContain("LockSprite", run.Do("show LockedUnitsPage/TheScroll/TheGrid/000003"));
        }
    }

    [Fact]
    public void AUnitPickedForASlotTakesItsPlaceOrTheSlotIsEmptied()
    {
        using (Run run = Open("/editteampage/"))
        {
            // Picking 2003 for Slot2 replaces 2002 there.
            run.Do("click Slot2", "run 1", "call SelectListPage.SelectUnit 2003", "run 1");
            Assert.Equal("[1000,2001,2003]", Team(run));
            Assert.Contains("headSprite [UISprite \"2003\"]", run.Do("show EditTeamPage/teamGrid/Slot2"));
            // A unit of the team picked for another slot trades places with it.
            run.Do("click Slot1", "run 1", "call SelectListPage.SelectUnit 2003", "run 1");
            // 2003 moves to index 1 and 2001 to index 2.
            Assert.Equal("[1000,2003,2001]", Team(run));
            run.Do("click Slot1", "run 1", "call SelectListPage.RemoveFromTeam", "run 1");
            // Removing from a middle slot closes the gap, so Slot2 is left empty and draws -1.
            Assert.Equal("[1000,2001]", Team(run));
            Assert.Contains("headSprite [UISprite \"-1\"]", run.Do("show EditTeamPage/teamGrid/Slot2"));
            // An empty slot: the picked unit joins at the end.
            run.Do("click Slot2", "run 1", "call SelectListPage.SelectUnit 2002", "run 1");
            Assert.Equal("[1000,2001,2002]", Team(run));
            // One SetTeam per change: replace, swap, remove and add.
            Assert.Equal(4, run.Calls("SetTeam"));
        }
    }

    [Fact]
    public void AKeyUsedOnAUnitBreaksItsLimit()
    {
        using (Run run = Open("/backpackpage/"))
        {
            // Tab B holds the keys; the clicked card opens UseKeyPage for the Bronze Key.
            run.Do("call TabPage.openTabB", "run 1", "click ItemCard(Clone)#4", "click useButton", "run 1");
            Assert.Contains("titleLabel [UILabel \"Use Bronze Key\"]", run.Do("show UseKeyPage"));
            // Card 000001 is the server's units.1, whose limit of 1 shows as +1.
            Assert.Contains("limitLabel [UILabel \"+1\"]", run.Do("show UseKeyPage/TheScroll/TheGrid/000001"));
            run.Do("click UseKeyPage/TheScroll/TheGrid/000001", "call SelectListPageVer2.BreakUnitLimit");
            Assert.Contains("messageLabel [UILabel \"Use Bronze Key on Knight?\"]", run.Do("show MessageBox"));
            string shown = run.Do("click okButton", "run 2", "show");
            Assert.Equal("2", run.Holds("users.0.units.1.limit"));
            // Item 19 is the key; one use takes its count from 5 to 4.
            Assert.Equal("{\"id\":19,\"num\":4}", run.Holds("users.0.items.3"));
            // After the use, the key page closes and the backpack is shown again.
            Assert.DoesNotContain("UseKeyPage [", shown);
            Assert.Contains("BackpackItemPage [BackpackPage]", shown);
        }
    }

    [Fact]
    public void PromotionListsItsConditionsAndPromotesWhenTheyAreMet()
    {
        using (Run run = new Run())
        {
            // Set before Open so the lobby loads unit 2001 with its limit broken 6 times, the
            // condition the unmet test reports.
            run.Server.State["users"][0]["units"][1]["limit"] = 6;
            Open("/unitdetailpage/2001", run);
            string shown = run.Do("click transferButton", "run 1", "show TransferPage");
            Assert.Contains("CommitButton [UIButton, Collider]", shown);
            Assert.Contains("BasePromoteCheck [UISprite \"check_on\"]", shown);
            // Each NumLabel reads held/needed: 10 ore against 1, 5 crests against 5, 5000 gold
            // against 1000.
            Assert.Contains("NameLabel [UILabel \"Iron Ore\"]\n      NumLabel [UILabel \"10/1\"]", shown);
            Assert.Contains("NameLabel [UILabel \"Crest of Valor\"]\n      NumLabel [UILabel \"5/5\"]", shown);
            Assert.Contains("NameLabel [UILabel \"Gold\"]\n      NumLabel [UILabel \"5000/1000\"]", shown);
            Assert.Contains("NameLabel [UILabel \"Paladin\"]", shown);
            // okButton accepts the promotion question.
            shown = run.Do("click CommitButton", "click okButton", "run 2", "show");
            Assert.Contains("messageLabel [UILabel \"The unit was promoted.\"]", shown);
            // The queued cutscene plays; a click on its only line closes it.
            Assert.Contains("MessageInput [UIInput \"Something big moves behind the hill.\"]", shown);
            Assert.Contains("no active object", run.Do("click EventMode2(Clone)", "run 0.1", "show EventMode2(Clone)"));
            Assert.DoesNotContain("TransferPage [", shown);
            Assert.DoesNotContain("UnitDetailPage [", shown);
            Assert.Contains("headSprite [UISprite \"2004\"]", run.Do("show EditTeamPage/teamGrid/Slot1"));
            // The unit keeps its place in the server list as 2004, with exp and limit back at 0.
            Assert.Equal("{\"id\":2004,\"exp\":0,\"limit\":0,\"skill1\":0,\"skill2\":-1,\"skill3\":-1,\"weapon\":\"W010\"}", run.Holds("users.0.units.1"));
            // Both the team and the knight team swap 2001 for 2004 in place.
            Assert.Equal("[1000,2004,2002]", Team(run));
            Assert.Equal("[1000,2004]", run.Holds("users.0.knightGVETeam.kt0"));
            // 5000 - 1000 = 4000 gold.
            Assert.Equal("4000", run.Holds("users.0.gold"));
            // The materials are taken; the key, item 19, stays at 5.
            Assert.Equal("[{\"id\":1,\"num\":3},{\"id\":2,\"num\":9},{\"id\":4,\"num\":0},{\"id\":19,\"num\":5}]", run.Holds("users.0.items"));
            // The new unit's equipment entry carries its weapon W010.
            Assert.Contains("W010", run.Holds("users.0.equipments.2004"));
        }
    }

    [Fact]
    public void PromotionUnmetShowsTheMessageAndChangesNothing()
    {
        using (Run run = Open("/unitdetailpage/2001"))
        {
            string shown = run.Do("click transferButton", "run 1", "show TransferPage");
            // With a limit of only +1 the commit button is disabled and the check is off.
            Assert.Contains("CommitButton [UIButton disabled, Collider]", shown);
            Assert.Contains("BasePromoteCheck [UISprite \"check_off\"]", shown);
            Assert.Contains("limitLabel [UILabel \"+1\"]", shown);
            // ClickPromotion is called directly, past the disabled button, so the refusal itself
            // is exercised.
            shown = run.Do("call TransferPage.ClickPromotion", "click okButton", "run 2", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"The unit's limit must be broken 6 times first.\"]", shown);
            // The unit is still 2001 and no gold was taken.
            Assert.Equal("2001", run.Holds("users.0.units.1.id"));
            Assert.Equal("5000", run.Holds("users.0.gold"));
        }
    }

    [Fact]
    public void LockedAndTeamedUnitsAreNotDismissed()
    {
        using (Run run = Open("/dismissunitpage/"))
        {
            // A unit of the team is offered with a free one: the server keeps it and dismisses the other, paying for that one.
            run.Do("click DismissUnitPage/TheScroll/TheGrid/000000", "click DismissUnitPage/TheScroll/TheGrid/000002", "call SelectListPage.DismissAll");
            ConfirmDismiss(run);
            // The list reloads: 2001 stays, 2003 is gone.
            Assert.Equal("2001 2002 ", Cards(run, "DismissUnitPage"));
            Assert.Contains("\"id\":2001", run.Holds("users.0.units"));
            Assert.DoesNotContain("\"id\":2003", run.Holds("users.0.units"));
            // Still 380: only 2003's 80 KP were paid.
            Assert.Equal("380", run.Holds("users.0.karma"));
            // A unit locked on the lock page leaves the dismissal's list; unlocked, it comes back.
            run.Do("call UIFrameManager.CloseURL /dismissunitpage/", "call UIFrameManager.GoURL /lockedunitspage/", "run 1",
                "click LockedUnitsPage/TheScroll/TheGrid/000001", "call SelectListPage.LockedAll", "run 1",
                "call UIFrameManager.CloseURL /lockedunitspage/", "call UIFrameManager.GoURL /dismissunitpage/", "run 1");
            // 2002 was card 000001 on the lock page and is now locked, so only 2001 is left.
            Assert.Equal("2001 ", Cards(run, "DismissUnitPage"));
            // Nothing chosen: refused at once.
            Assert.Contains("messageLabel [UILabel \"Dismiss: choose at least one unit.\"]", run.Do("call SelectListPage.DismissAll", "show MessageBox"));
            // Only the first dismissal reached the server; the empty one was refused before any
            // call.
            Assert.Equal(1, run.Calls("DismissUnits"));
        }
    }

    [Fact]
    public void TheTeamKeepsOneUnitAndNoMoreThanItsCap()
    {
        using (Run run = Open("/editteampage/"))
        {
            // Three slots, Slot0 to Slot2.
            Assert.Contains("Slot2", run.Do("show EditTeamPage"));
            Assert.DoesNotContain("Slot3", run.Do("show EditTeamPage"));
            // A fourth unit past the slots (as a caller could ask) goes to the server, which refuses it; the team is fetched again.
            run.Do("click Slot2", "run 1", "call SelectListPage.SetSwitchTarget -1 3", "call SelectListPage.SelectUnit 2003", "run 1");
            Assert.Contains("messageLabel [UILabel \"The team is full.\"]", run.Do("show MessageBox"));
            // The refused change leaves the server's team as it was, and the team fetched again
            // redraws Slot2 with 2002.
            Assert.Equal("[1000,2001,2002]", Team(run));
            Assert.Contains("headSprite [UISprite \"2002\"]", run.Do("click okButton", "show EditTeamPage/teamGrid/Slot2"));
            // The last unit of the team stays.
            run.Do("click Slot2", "run 1", "call SelectListPage.RemoveFromTeam", "run 1", "click Slot1", "run 1", "call SelectListPage.RemoveFromTeam", "run 1");
            Assert.Equal("[1000]", Team(run));
            run.Do("click Slot0", "run 1", "call SelectListPage.RemoveFromTeam");
            Assert.Contains("messageLabel [UILabel \"A team needs at least one unit.\"]", run.Do("show MessageBox"));
            // The refusal keeps the pick page open.
            Assert.Contains("SelectUnitPage [SelectListPage]", run.Do("show"));
            Assert.Equal("[1000]", Team(run));
        }
    }

    [Fact]
    public void AKeyOnAUnitAtItsLimitOrWithNoUnitChosenIsRefused()
    {
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["units"][1]["limit"] = 6;
            Open("/backpackpage/", run);
            // The key page is opened from item 19 through method calls rather than card clicks.
            run.Do("call TabPage.openTabB", "run 1", "call SwitchContentPage.SetupBackpackContent 19 Item BackpackItemPage", "call SwitchContentPage.UseBackpackItem", "run 1");
            // With no card chosen, BreakUnitLimit is refused before any confirmation.
            Assert.Contains("messageLabel [UILabel \"Choose one unit.\"]", run.Do("call SelectListPageVer2.BreakUnitLimit", "show MessageBox"));
            // Card 000001 is units.1, set to limit 6 above; the confirmation is accepted and the
            // refusal follows.
            run.Do("click okButton", "click UseKeyPage/TheScroll/TheGrid/000001", "call SelectListPageVer2.BreakUnitLimit", "click okButton", "run 2");
            Assert.Contains("messageLabel [UILabel \"This unit's limit can't be broken further.\"]", run.Do("show MessageBox"));
            Assert.Equal("6", run.Holds("users.0.units.1.limit"));
            // The key count stays at 5: nothing was used.
            Assert.Equal("{\"id\":19,\"num\":5}", run.Holds("users.0.items.3"));
        }
    }

    [Fact]
    public void FriendsAndRequestsShowTheirLeadersAndARequestIsAcceptedOrRefused()
    {
        using (Run run = Open("/managefriendspage/friends"))
        {
            string shown = run.Do("show ManageFriendsPage");
            // Each friend row shows the name, then the leader unit's head sprite.
            Assert.Contains("FriendNameLabel [UILabel \"Mordred\"]\n      LeaderUnit [UnitsCard]\n        headSprite [UISprite \"2003\"]", shown);
            Assert.Contains("LvLabel [UILabel \"Lv.5\"]", shown);
            Assert.Contains("DeleteBtn [UIButton]", shown);
            Assert.Contains("friendCountLabel [UILabel \"1/20\"]", shown);
            // The requests tab is reached by closing the page and opening it by the requests URL.
            shown = run.Do("call UIFrameManager.CloseURL /managefriendspage/", "call UIFrameManager.GoURL /managefriendspage/requests", "run 1", "show ManageFriendsPage");
            Assert.Contains("FriendNameLabel [UILabel \"From Lancelot: a friend request\"]", shown);
            Assert.Contains("MsgLabel [UILabel \"Hello from Gawain.\"]", shown);
            Assert.Contains("AcceptBtn [UIButton, UIEventListener]", shown);
            shown = run.Do("click Friend0/AcceptBtn", "run 1", "show ManageFriendsPage");
            // Accepting adds each player to the other's list: U0002 to users.0, U0001 to users.1.
            Assert.Equal("[\"U0101\",\"U0002\"]", run.Holds("users.0.friends"));
            Assert.Equal("[\"U0001\"]", run.Holds("users.1.friends"));
            Assert.DoesNotContain("Lancelot", shown);
            // One accepted friend takes the count from 1 to 2.
            Assert.Contains("friendCountLabel [UILabel \"2/20\"]", shown);
            // Rejecting the remaining request empties the request list and leaves the friends
            // unchanged.
            shown = run.Do("click Friend0/RejectBtn", "run 1", "show ManageFriendsPage");
            Assert.DoesNotContain("Friend0", shown);
            Assert.Equal("[]", run.Holds("friendRequests"));
            Assert.Equal("[\"U0101\",\"U0002\"]", run.Holds("users.0.friends"));
        }
    }

    [Fact]
    public void ARequestIsNotAcceptedPastTheFriendCap()
    {
        using (Run run = new Run())
        {
            // With a cap of 1 and one friend already held, accepting has no room.
            run.Server.State["users"][0]["friendCap"] = 1;
            Open("/managefriendspage/requests", run);
            Assert.Contains("messageLabel [UILabel \"The friend list is full.\"]", run.Do("click Friend0/AcceptBtn", "run 1", "show MessageBox"));
            Assert.Equal("[\"U0101\"]", run.Holds("users.0.friends"));
            // Both requests stay on the server, and the refused one is still listed.
            Assert.Equal(2, run.Server.State["friendRequests"].Count);
            Assert.Contains("From Lancelot", run.Do("show ManageFriendsPage"));
        }
    }
}
