/*
 * Checks the lobby's home page and its navigation. Each test reaches the lobby with ToLobby,
 * sometimes after editing the server state. It then drives pages by clicks, by calling methods by
 * name and by UIFrameManager.GoURL, and reads results from the shown tree and from Run.Log, where
 * web views and unresolved URLs are recorded. System.Threading is needed because the banner
 * rotation follows the system clock, so that test waits in real time.
 */
using System.Threading;
using Xunit;

/// <summary>The lobby: home page, navigation by URL, sorting and filter pages.</summary>
public class LobbyTests
{
    /// <summary>
    /// The home page is checked against the seeded news: two of three banners, the progress shown
    /// as 2-4, and the buttons that this progress and the main unit's level unlock.
    /// </summary>
    [Fact]
    public void HomeShowsTheServersBannersTickerAndProgressGatedButtons()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string home = run.Do("show HomePage");
            // Two of the three banners are in their time window; the first dot is lit.
            Assert.Contains("contentLabel [UILabel \"Summer gacha\"]", home);
            Assert.Contains("contentLabel [UILabel \"Event notes\"]", home);
            Assert.DoesNotContain("Old event", home);
            Assert.Contains("bannerIdxPrefab(Clone) [UISprite \"board_pagination01\"]\n    bannerIdxPrefab(Clone) [UISprite \"board_pagination00\"]", home);
            // Progress 2-4 keeps the song button locked; the main unit's level opens the guilds.
            Assert.Contains("stageLabel [UILabel \"2-4\"]", home);
            Assert.Contains("songButton [Collider, UIButton disabled]", home);
            Assert.Contains("knightsGuildButton [ButtonController, UIButton, Collider]", home);
            // The banners move on after five seconds of the system clock.
            Thread.Sleep(5100);
            Assert.Contains("bannerIdxPrefab(Clone) [UISprite \"board_pagination00\"]\n  bannerIdxPrefab(Clone) [UISprite \"board_pagination01\"]",
                run.Do("run 0.1", "show HomePage/bannerIdxGrid"));
        }
    }

    /// <summary>
    /// Exp 0 puts the main unit under level 10, so the guild button shows its tip. Two more entries
    /// in questComplete under "2" bring the progress to 2-6, which opens the feedback box. After
    /// okButton and GoHomePage, the feedback web view has been logged and the box does not come
    /// back.
    /// </summary>
    [Fact]
    public void AMainUnitBelowTheGuildLevelLocksTheGuildsAndProgress2_6AsksForFeedbackOnce()
    {
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["units"][0]["exp"] = 0;
            run.Server.State["users"][0]["questComplete"]["2"].Add(1);
            run.Server.State["users"][0]["questComplete"]["2"].Add(1);
            run.ToLobby();
            Assert.Contains("knightsGuildTip [UILabel \"Opens at Lv.10\"]", run.Do("show HomePage"));
            Assert.Contains("titleLabel [UILabel \"Your opinion\"]", run.Do("show MessageBox"));
            run.Do("click okButton", "call BaseLobbyMode.GoHomePage", "run 1");
            Assert.Contains("[WebView] https://feedback.example/", run.Log);
            Assert.DoesNotContain("Your opinion", run.Do("show"));
        }
    }

    /// <summary>
    /// Each marquee label shows one text at a time and moves on during a run of seven seconds.
    /// Marquee0 starts empty and later shows its text. The expired notice never appears, since it
    /// lies outside its window.
    /// </summary>
    [Fact]
    public void TickerLabelsTakeTurnsThroughTheTextsInTheirWindow()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            Assert.Contains("Marquee0 [UILabel \"\"]\n  Marquee1 [UILabel \"Maintenance is over.\"]", run.Do("show HomePage"));
            Assert.Contains("Marquee0 [UILabel \"Welcome, knights!\"]", run.Do("run 7", "show HomePage/Marquee0"));
            Assert.Contains("Marquee1 [UILabel \"Maintenance is over.\"]", run.Do("run 7", "show HomePage/Marquee1"));
            Assert.DoesNotContain("Expired notice", run.Do("run 7", "show HomePage"));
        }
    }

    /// <summary>
    /// Links that carry the player's UID pass it as a uid query parameter. ActivityCard#2, the
    /// second banner, holds a web address and opens the web view. The first banner holds a page URL
    /// and replaces the home page with the gacha page.
    /// </summary>
    [Fact]
    public void BannerWithAPageURLOpensThePageAndAWebAddressTheWebView()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            // The home page's gamer, guild and full-version links open the server's addresses (the last two with the UID).
            run.Do("call HomePage.OpenGamer", "call HomePage.OpenGuild", "call HomePage.ClickVisibleBtn");
            Assert.Contains("[WebView] https://gamer.example/", run.Log);
            Assert.Contains("[WebView] https://guild.example/profile?uid=U0001", run.Log);
            Assert.Contains("[WebView] https://full.example/download?uid=U0001", run.Log);
            string shown = run.Do("call ActivityCard#2.OpenWebViewForMore", "show HomePage/webView");
            Assert.Contains("[WebView] https://news.example/event?uid=U0001", run.Log);
            Assert.Contains("webView [WebViewPage]", shown);
            shown = run.Do("call ActivityCard.OpenWebViewForMore", "show");
            Assert.Contains("GachaContentPage [GachaContentPage]", shown);
            Assert.DoesNotContain("HomePage [HomePage]", shown);
        }
    }

    /// <summary>
    /// Each back is followed by run 0.6 so the closing has finished before the tree is shown. Back
    /// buttons either go home, closing their page, or go to a set URL. While a message is open,
    /// Escape closes only that message; pressed again, it closes the page.
    /// </summary>
    [Fact]
    public void BackButtonAndBackKeyGoHomeClosingTheirPageUnlessAWindowIsOpen()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string shown = run.Do("call BaseLobbyMode.CloseHomePage", "call UIFrameManager.GoURL /giftpanel", "run 1", "click GiftPanel/BackButton", "run 0.6", "show");
            Assert.DoesNotContain("GiftPanel", shown);
            Assert.Contains("HomePage [HomePage]", shown);
            // A back button to a URL (the unit list's, to the team page; the promotion page's, to the unit's detail).
            shown = run.Do("call UIFrameManager.GoURL /editteampage/", "run 1", "click Slot2", "run 1", "click SelectUnitPage/backButton", "run 0.6", "show");
            Assert.DoesNotContain("SelectUnitPage", shown);
            Assert.Contains("EditTeamPage [EditTeamPage]", shown);
            shown = run.Do("call UIFrameManager.GoURL /unitdetailpage/2001", "run 1", "click transferButton", "run 1", "click TransferPage/BackButton", "run 0.6", "show");
            Assert.DoesNotContain("TransferPage", shown);
            Assert.Contains("UnitDetailPage [UnitDetailPage]", shown);
            run.Do("call BaseLobbyMode.CloseHomePage", "call UIFrameManager.GoURL /giftpanel", "run 1", "call BaseLobbyMode.OpenMsg Note Hello null");
            Assert.Contains("GiftPanel [GiftPanel]", run.Do("call Keyboard.Press Escape", "run 0.6", "show"));
            shown = run.Do("click okButton", "call Keyboard.Press Escape", "run 0.6", "show");
            Assert.DoesNotContain("GiftPanel", shown);
            Assert.Contains("HomePage [HomePage]", shown);
        }
    }

    /// <summary>
    /// Opened for the home page with Level as the key, the friends mode disables Seniority and
    /// LimitBreak, lists no ID key, and marks Level with SelectSprite. Clicking Rare closes the
    /// page and sets HomePage.sortingKey, so reopening in units mode marks Rare.
    /// </summary>
    [Fact]
    public void SortingPageBlocksKeysOfTheModeMarksTheChosenKeyAndCloses()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string shown = run.Do("call BaseLobbyMode.OpenSortingPage HomePage Level null", "call UIFrameManager.GoURL /sortingpage/friends", "show SortingPage");
            Assert.Contains("Seniority [UIButton disabled]", shown);
            Assert.Contains("LimitBreak [UIButton disabled]", shown);
            Assert.DoesNotContain("ID [UIButton", shown);
            Assert.Contains("Level [UIButton]\n        Label [UILabel \"Level\"]\n        Background [UISprite \"button_01\"]\n        SelectSprite", shown);
            Assert.DoesNotContain("SortingPage", run.Do("click UnitGrid/Rare", "show"));
            Assert.Equal("Rare\n", run.Do("call HomePage.sortingKey.ToString"));
            Assert.Contains("Rare [UIButton]\n        Label [UILabel \"Rare\"]\n        Background [UISprite \"button_01\"]\n        SelectSprite",
                run.Do("call UIFrameManager.GoURL /sortingpage/units", "show SortingPage"));
        }
    }

    /// <summary>
    /// The arguments list rarities 1,2 and element 3. Clicking a listed value, Rare1 or Element3,
    /// ends on button_01. Clicking an unlisted one, Rare3 or the level switch, ends on button_02.
    /// </summary>
    [Fact]
    public void FilterPageTogglesRaritiesValuesAndTheDontShowSwitches()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string shown = run.Do("call BaseLobbyMode.OpenFilterPage 1,2 3 False False null", "call UIFrameManager.GoURL /filterpage/unit",
                "click FilterPage/Rare3", "click Rare1", "click Element3", "click notShowLvUnitButton", "show FilterPage");
            Assert.Contains("Rare1 [UIButton, FilterBtnValue]\n    Background [UISprite \"button_01\"]", shown);
            Assert.Contains("Rare3 [UIButton, FilterBtnValue]\n    Background [UISprite \"button_02\"]", shown);
            Assert.Contains("Element3 [UIButton, FilterBtnValue]\n        Background [UISprite \"button_01\"]", shown);
            Assert.Contains("notShowLvUnitButton [UIButton, UISprite \"button_02\"]", shown);
            Assert.DoesNotContain("FilterPage", run.Do("click FilterPage/closeButton", "show"));
        }
    }

    /// <summary>
    /// A URL's first path part must equal a page's name in lower case: /sortingpagex finds nothing,
    /// while /bgpage/homepage finds BgPage and leaves homepage as its parameter. For an unknown
    /// URL, GoURL reports the missing page either in its result or in the log.
    /// </summary>
    [Fact]
    public void URLsFindThePageByWholePathPartsAndTheRestIsItsParameters()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            Assert.Equal("SortingPage\n", run.Do("call UIFrameManager.GetPageFromURL /sortingpage/units"));
            Assert.Equal("BgPage\n", run.Do("call UIFrameManager.GetPageFromURL /bgpage/homepage"));
            Assert.Equal("null\n", run.Do("call UIFrameManager.GetPageFromURL /sortingpagex"));
            Assert.Equal("null\n", run.Do("call UIFrameManager.GetPageFromURL /nosuchpage/"));
            Assert.Contains("No page for URL /nosuchpage/", run.Do("call UIFrameManager.GoURL /nosuchpage/") + run.Log);
        }
    }
}
