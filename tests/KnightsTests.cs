/*
 * Exercises the guild screens end to end through a Run: each test may edit Run.Server.State,
 * enters through ToGuilds, drives the client with command strings passed to Run.Do, and checks
 * both the text that Do returns from its show commands and the server's records, read back with
 * Holds or counted with Calls. Edits made before ToGuilds shape what the pages show. Edits made
 * after it reach only the server's checks, so the client's rules and the server's rules can be
 * tested apart.
 */
using Xunit;

/// <summary>The knights guilds for a player with no guild: founding, search, lists, invites, guild info.</summary>
public class KnightsTests
{
    /// <summary>
    /// From the title into the guild frame by the home page's guild button. The frame fetches the
    /// player's data again only 30 s after its last fetch (counted from the start), so the lobby
    /// waits that long first.
    /// </summary>
    static void ToGuilds(Run run)
    {
        run.ToLobby();
        run.Do("run 30", "click knightsGuildButton", "run 1");
        // ClickThrough clicks through what the opened frame puts in front, so each test starts on
        // the frame's own page.
        run.ClickThrough();
    }

    /// <summary>
    /// The player starts with 5000 gold, and founding costs the 3000 shown, which leaves 2000. Four
    /// guilds exist before, so the new one is the fifth record, guilds.4, with ID G0005. Its leader
    /// is U0001, it has one member, and the player's job becomes president.
    /// </summary>
    [Fact]
    public void FreeMainPageFoundsAGuildLedByThePlayer()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            string shown = run.Do("show KnightsFreeMainPage");
            Assert.Contains("requireLevelLabel [UILabel \"[703315]Player level：12\"]", shown);
            Assert.Contains("requireGoldLabel [UILabel \"[703315]Gold：3000\"]", shown);
            Assert.Contains("createButtonCtrl [ButtonController, UIButton, Collider]", shown);
            shown = run.Do("set KnightsFreeMainPage.InputBox Avalon", "show KnightsFreeMainPage/InputBox");
            // Avalon's six characters against the 12 allowed give 6/12.
            Assert.Contains("displayer [UILabel \"6/12\"]", shown);
            // The name is free: the icon choice opens (the units the player has met); picking one founds the guild.
            Assert.Contains("iconGrid [UIGrid]\n    2001", run.Do("click createButtonCtrl", "run 1", "show KnightsSelectIconPage"));
            // After run 2 the free page is gone and the guild's info page shows, with icon 2002 as
            // the portrait and Arthur as leader.
            shown = run.Do("click 2002", "run 2", "show");
            Assert.DoesNotContain("KnightsFreeMainPage", shown);
            Assert.Contains("presidentLabel [UILabel \"Leader：Arthur\"]", shown);
            Assert.Contains("memberLabel [UILabel \"Members：1/20\"]", shown);
            Assert.Contains("portrait [UISprite \"2002\"]", shown);
            Assert.StartsWith("{\"guildID\":\"G0005\",\"name\":\"Avalon\",\"leaderID\":\"U0001\",\"memberAmount\":1,", run.Holds("guilds.4"));
            Assert.Equal("\"president\"", run.Holds("users.0.guildJob"));
            Assert.Equal("2000", run.Holds("users.0.gold"));
        }
    }

    /// <summary>
    /// The empty name is refused on the client before any CanCreateGuild request goes out. The
    /// taken name Round Table reaches the server, whose refusal keeps the icon page closed.
    /// </summary>
    [Fact]
    public void AnEmptyOrTakenNameIsRefusedWithItsMessage()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            Assert.Contains("messageLabel [UILabel \"Please enter a guild name.\"]", run.Do("click createButtonCtrl", "run 1", "show MessageBox"));
            Assert.Equal(0, run.Calls("CanCreateGuild"));
            string shown = run.Do("click okButton", "set KnightsFreeMainPage.InputBox \"Round Table\"", "click createButtonCtrl", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"That guild name is taken.\"]", shown);
            Assert.DoesNotContain("KnightsSelectIconPage", shown);
            // Four guilds are seeded; a fifth would mean the taken name had been founded anyway.
            Assert.Equal(4, run.Server.State["guilds"].Count);
        }
    }

    /// <summary>
    /// Three runs, one per rule: a level short of 12, gold one short of 3000, and gold spent only
    /// after the page was shown. The client catches the first two, marking the shortfall in red and
    /// disabling the controls. The third passes the client and only the server refuses it.
    /// </summary>
    [Fact]
    public void FoundingNeedsTheLevelAndTheGoldOnTheClientAndTheGoldOnTheServer()
    {
        using (Run run = new Run())
        {
            // Level 11 of the 12 needed: the level shows red, the name box and the button are off.
            run.Server.State["users"][0]["units"][0]["exp"] = 1000;
            ToGuilds(run);
            string shown = run.Do("show KnightsFreeMainPage");
            Assert.Contains("requireLevelLabel [UILabel \"[703315]Player level：[FF0000]12\"]", shown);
            Assert.Contains("requireGoldLabel [UILabel \"[703315]Gold：3000\"]", shown);
            Assert.Contains("createButtonCtrl [ButtonController, UIButton disabled, Collider]", shown);
            Assert.Contains("InputBox [UIInput \"\", InputTextNum, Collider, UIButton disabled]", shown);
        }
        using (Run run = new Run())
        {
            // 2999 is one gold under the 3000 asked, which is enough to disable the button while
            // the level requirement is met.
            run.Server.State["users"][0]["gold"] = 2999;
            ToGuilds(run);
            string shown = run.Do("show KnightsFreeMainPage");
            Assert.Contains("requireGoldLabel [UILabel \"[703315]Gold：[FF0000]3000\"]", shown);
            Assert.Contains("createButtonCtrl [ButtonController, UIButton disabled, Collider]", shown);
        }
        using (Run run = new Run())
        {
            ToGuilds(run);
            // The gold is spent after the page was shown: the server refuses.
            run.Server.State["users"][0]["gold"] = 100;
            string shown = run.Do("set KnightsFreeMainPage.InputBox Avalon", "click createButtonCtrl", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Not enough gold.\"]", shown);
            // The refusal ends the flow, and no GetGuildList request follows.
            Assert.Equal(0, run.Calls("GetGuildList"));
        }
    }

    /// <summary>
    /// Two runs with the player placed in G0001. As member, the edit and icon buttons are absent,
    /// and a notice save forced through the page's methods is refused by the server, so the stored
    /// notice is kept. As president, the icon button shows and the save updates both the record and
    /// the input's label.
    /// </summary>
    [Fact]
    public void OwnGuildInfoShowsControlsByGuildJobAndSavingTheNoticeSendsSetGuildInfo()
    {
        using (Run run = new Run())
        {
            // guildID and guildJob are set before ToGuilds, so the frame opens on the guild's info
            // page instead of the free page.
            run.Server.State["users"][0]["guildID"] = "G0001";
            run.Server.State["users"][0]["guildJob"] = "member";
            ToGuilds(run);
            string shown = run.Do("show KnightsInfoPage");
            Assert.Contains("presidentLabel [UILabel \"Leader：Lancelot\"]", shown);
            // Guild points 450 lie between the levels' 300 and 600: half way.
            Assert.Contains("LvProg [UISlider 0.5]", shown);
            // Level 3 with 450 points shows the next level's threshold, 600, as the denominator.
            Assert.Contains("levelLabel [UILabel \"Lv 3  Guild points :  450/600\"]", shown);
            Assert.Contains("noticeBoardInput [UIInput \"\"]\n    Label [UILabel \"Raid at nine.\"]", shown);
            Assert.Contains("progressLabel [UILabel \"5/5\"]\n      reachedMark", shown);
            // A member may change neither the notice nor the icon; the server refuses it too.
            Assert.DoesNotContain("editButton", shown);
            Assert.DoesNotContain("changeIconButton", shown);
            Assert.Contains("settingButton", shown);
            // With no edit button to click, the page's methods are called directly; the server
            // still answers with its job check.
            run.Do("call KnightsInfoPage.ClickEditNoticeBoard", "run 0.1", "set KnightsInfoPage.noticeBoardInput \"Gather at dawn.\"",
                "call KnightsInfoPage.SubmitNoticeBoard", "run 1");
            Assert.Contains("messageLabel [UILabel \"Your guild job may not change that.\"]", run.Do("show MessageBox"));
            Assert.Equal("\"Raid at nine.\"", run.Holds("guilds.0.noticeBoard"));
        }
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["guildID"] = "G0001";
            run.Server.State["users"][0]["guildJob"] = "president";
            ToGuilds(run);
            Assert.Contains("changeIconButton", run.Do("show KnightsInfoPage"));
            // Unlike the member's run, isSubmitMsg is called before SubmitNoticeBoard here, and
            // with that order exactly one SetGuildInfo request goes out.
            string shown = run.Do("call KnightsInfoPage.ClickEditNoticeBoard", "run 0.1", "set KnightsInfoPage.noticeBoardInput \"Gather at dawn.\"",
                "call KnightsInfoPage.isSubmitMsg", "call KnightsInfoPage.SubmitNoticeBoard", "run 1", "show KnightsInfoPage/noticeBoardInput");
            Assert.Equal(1, run.Calls("SetGuildInfo"));
            Assert.Equal("\"Gather at dawn.\"", run.Holds("guilds.0.noticeBoard"));
            Assert.Contains("Label [UILabel \"Gather at dawn.\"]", shown);
        }
    }

    /// <summary>
    /// The list first shows every guild. A search for join method Review and direction Leisure
    /// leaves Grail Quest alone, and the join label reads By request for Review. A later search by
    /// name matches only a whole, exact name.
    /// </summary>
    [Fact]
    public void SearchListsTheGuildsThatMatchNameJoinMethodAndDirection()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            string shown = run.Do("click listViewButton", "run 1", "show itemGrid");
            Assert.Contains("nameLabel [UILabel \"Round Table\"]", shown);
            Assert.Contains("infoLabel [UILabel \"Leader：Percival\\nMembers：1/20\\nAim：Leisure\\nJoining：By request\"]", shown);
            Assert.Contains("commentLabel [UILabel \"Not hiring.\"]\n    applyButton [UIButton disabled, Collider]\n    applyLabel [UILabel \"Not hiring\"]", shown);
            shown = run.Do("click searchButton", "call GuildSearchPage.ChangeJoin Review", "call GuildSearchPage.ChangeDirection Leisure",
                "show guildSearchPage/joinLabel", "click YesButton", "run 1", "show itemGrid");
            Assert.StartsWith("joinLabel [UILabel \"By request\"]", shown);
            Assert.Contains("nameLabel [UILabel \"Grail Quest\"]", shown);
            Assert.DoesNotContain("Round Table", shown);
            Assert.DoesNotContain("Silent Oaks", shown);
            // Each open starts unfiltered: the name alone finds the guild of exactly that name.
            shown = run.Do("click searchButton", "set GuildSearchPage.nameInput \"Round Table\"", "click YesButton", "run 1", "show KnightsListViewPage");
            Assert.Contains("nameLabel [UILabel \"Round Table\"]", shown);
            Assert.DoesNotContain("Grail Quest", shown);
            // Round begins Round Table but matches nothing, so the empty label shows and no card
            // is built.
            shown = run.Do("click searchButton", "set GuildSearchPage.nameInput Round", "click YesButton", "run 1", "show KnightsListViewPage");
            Assert.Contains("emptyLabelObj", shown);
            Assert.DoesNotContain("nameLabel", shown);
        }
    }

    /// <summary>
    /// Opening the search page puts the counter at 0/12. Setting the input's container to Knights,
    /// seven characters, makes it 7/12.
    /// </summary>
    [Fact]
    public void TheSearchNameInputCountsItsCharacters()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            // The counter's label is no part of the code: a placeholder under the input holds it.
            string shown = run.Do("click listViewButton", "run 1", "click searchButton", "run 0.1", "show guildSearchPage/nameInput");
            Assert.Contains("nameInput [UIInput \"\", InputTextNum]\n  displayer [UILabel \"0/12\"]", shown);
            Assert.Contains("displayer [UILabel \"7/12\"]", run.Do("set InputTextNum.container Knights", "show guildSearchPage/nameInput"));
        }
    }

    /// <summary>
    /// The recommended list holds two cards, not three, led by Lancelot's guild. Applying to Grail
    /// Quest opens a message box with a 30-character limit and stores the request with its text.
    /// Applying to the open guild joins it at once and raises its members to four.
    /// </summary>
    [Fact]
    public void RecommendedGuildsTakeARequestOrJoinAtOnceWhereOpen()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            // Hiring and not full, the best ranked first.
            string shown = run.Do("click listViewButton", "run 1", "click recommendButton", "run 1", "show itemGrid");
            Assert.Contains("(Clone)1 [KnightsInfoCard, UIButton]\n    infoLabel [UILabel \"Leader：Lancelot", shown);
            Assert.Contains("(Clone)2 [KnightsInfoCard, UIButton]\n    infoLabel [UILabel \"Leader：Percival", shown);
            Assert.DoesNotContain("(Clone)3", shown);
            shown = run.Do("click knightInfoPrefab(Clone)2/applyButton", "show InputMsg");
            Assert.Contains("titleLabel [UILabel \"Apply to Grail Quest\"]", shown);
            Assert.Contains("Label [UILabel \"Hello! May I join?\"]\n    displayer [UILabel \"0/30\"]", shown);
            shown = run.Do("set MessagePage.InputBox \"I like tea.\"", "click YesButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"Your request was sent.\"]", shown);
            // The request is stored as the UID, the guild ID and the typed message, here for
            // G0003.
            Assert.Contains("{\"UID\":\"U0001\",\"guildID\":\"G0003\",\"msg\":\"I like tea.\"}", run.Holds("guildRequests"));
            // Round Table is open to all: the player joins and the frame shows the player's guild.
            shown = run.Do("click okButton", "click knightInfoPrefab(Clone)1/applyButton", "click YesButton", "run 2", "show");
            Assert.Contains("messageLabel [UILabel \"You joined the guild.\"]", shown);
            Assert.Contains("memberLabel [UILabel \"Members：4/20\"]", shown);
            Assert.DoesNotContain("KnightsListViewPage", shown);
            Assert.Equal("\"G0001\"", run.Holds("users.0.guildID"));
            Assert.Equal("\"member\"", run.Holds("users.0.guildJob"));
            // Joining one guild also drops the request the player sent to another.
            Assert.DoesNotContain("U0001", run.Holds("guildRequests"));
        }
    }

    /// <summary>
    /// The full guild is the second card of the list. The refusal stores no request and leaves
    /// guilds.1.memberAmount at 1.
    /// </summary>
    [Fact]
    public void ARequestToAFullGuildIsRefused()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            string shown = run.Do("click listViewButton", "run 1", "click knightInfoPrefab(Clone)2/applyButton", "click YesButton", "run 1", "show MessageBox");
            Assert.Contains("messageLabel [UILabel \"That guild is full.\"]", shown);
            Assert.DoesNotContain("U0001", run.Holds("guildRequests"));
            Assert.Equal("1", run.Holds("guilds.1.memberAmount"));
        }
    }

    /// <summary>
    /// The invite list holds Percival's and Tristan's guilds. Declining the first removes both its
    /// card and the G0003 invite. Accepting the second joins G0004.
    /// </summary>
    [Fact]
    public void InvitesAreListedRefusingRemovesOneAndAcceptingJoins()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            string shown = run.Do("click inviteListButton", "run 1", "show itemGrid");
            Assert.Contains("(Clone)1 [KnightsInfoCard]\n    infoLabel [UILabel \"Leader：Percival", shown);
            // An invite can be accepted even from a guild that is not hiring.
            Assert.Contains("(Clone)2 [KnightsInfoCard]\n    infoLabel [UILabel \"Leader：Tristan", shown);
            Assert.Contains("commentLabel [UILabel \"Not hiring.\"]\n    applyButton [UIButton, Collider]", shown);
            Assert.DoesNotContain("(Clone)1", run.Do("click knightInvitePrefab(Clone)1/declineButton", "run 1", "show itemGrid"));
            Assert.DoesNotContain("G0003", run.Holds("guildInvites"));
            shown = run.Do("click knightInvitePrefab(Clone)2/applyButton", "run 2", "show");
            Assert.Contains("messageLabel [UILabel \"You joined the guild.\"]", shown);
            Assert.Contains("presidentLabel [UILabel \"Leader：Tristan\"]", shown);
            Assert.Equal("\"G0004\"", run.Holds("users.0.guildID"));
            // After one decline and one accept, no invite is left.
            Assert.Equal("[]", run.Holds("guildInvites"));
        }
    }

    /// <summary>
    /// declineAllButton empties both the grid and guildInvites, and the player's guildID stays
    /// empty, so declining joins no guild.
    /// </summary>
    [Fact]
    public void RefusingAllInvitesRemovesThemAll()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            string shown = run.Do("click inviteListButton", "run 1", "click declineAllButton", "run 1", "show itemGrid");
            Assert.DoesNotContain("KnightsInfoCard", shown);
            Assert.Equal("[]", run.Holds("guildInvites"));
            Assert.Equal("\"\"", run.Holds("users.0.guildID"));
        }
    }

    /// <summary>
    /// Clicking a list card opens that guild's info page without the member controls, and it
    /// replaces the list. The tab page's back button then restores the list and closes the info
    /// page.
    /// </summary>
    [Fact]
    public void AGuildsDetailsAreReadOnlyAndBackReturnsToTheList()
    {
        using (Run run = new Run())
        {
            ToGuilds(run);
            run.Do("click listViewButton", "run 1", "click knightInfoPrefab(Clone)1", "run 1");
            run.ClickThrough();
            string shown = run.Do("show");
            Assert.Contains("achievementTitleLabel [UILabel \"Achievements of Round Table\"]", shown);
            Assert.DoesNotContain("editButton", shown);
            Assert.DoesNotContain("settingButton", shown);
            Assert.DoesNotContain("changeIconButton", shown);
            Assert.DoesNotContain("KnightsListViewPage", shown);
            shown = run.Do("click KnightsTabPage/backButton", "run 1", "show");
            Assert.Contains("KnightsListViewPage", shown);
            Assert.DoesNotContain("KnightsInfoPage", shown);
        }
    }
}
