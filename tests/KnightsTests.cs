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
    }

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
            Assert.Contains("displayer [UILabel \"6/12\"]", shown);
            // The name is free: the icon choice opens (the units the player has met); picking one founds the guild.
            Assert.Contains("iconGrid [UIGrid]\n    2001", run.Do("click createButtonCtrl", "run 1", "show KnightsSelectIconPage"));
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
            Assert.Equal(4, run.Server.State["guilds"].Count);
        }
    }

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
            Assert.Equal(0, run.Calls("GetGuildList"));
        }
    }

    [Fact]
    public void OwnGuildInfoShowsControlsByGuildJobAndSavingTheNoticeSendsSetGuildInfo()
    {
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["guildID"] = "G0001";
            run.Server.State["users"][0]["guildJob"] = "member";
            ToGuilds(run);
            string shown = run.Do("show KnightsInfoPage");
            Assert.Contains("presidentLabel [UILabel \"Leader：Lancelot\"]", shown);
            // Guild points 450 lie between the levels' 300 and 600: half way.
            Assert.Contains("LvProg [UISlider 0.5]", shown);
            Assert.Contains("levelLabel [UILabel \"Lv 3  Guild points :  450/600\"]", shown);
            Assert.Contains("noticeBoardInput [UIInput \"\"]\n    Label [UILabel \"Raid at nine.\"]", shown);
            Assert.Contains("progressLabel [UILabel \"5/5\"]\n      reachedMark", shown);
            // A member may change neither the notice nor the icon; the server refuses it too.
            Assert.DoesNotContain("editButton", shown);
            Assert.DoesNotContain("changeIconButton", shown);
            Assert.Contains("settingButton", shown);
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
            string shown = run.Do("call KnightsInfoPage.ClickEditNoticeBoard", "run 0.1", "set KnightsInfoPage.noticeBoardInput \"Gather at dawn.\"",
                "call KnightsInfoPage.isSubmitMsg", "call KnightsInfoPage.SubmitNoticeBoard", "run 1", "show KnightsInfoPage/noticeBoardInput");
            Assert.Equal(1, run.Calls("SetGuildInfo"));
            Assert.Equal("\"Gather at dawn.\"", run.Holds("guilds.0.noticeBoard"));
            Assert.Contains("Label [UILabel \"Gather at dawn.\"]", shown);
        }
    }
}
