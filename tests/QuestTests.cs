using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The quests: the chapter lists of the quest page's tabs (Prologue, Old Ruins, Border Village and
/// Dark Forest, which waits for Border Village; branch and irregular chapters), a chapter's stages,
/// the deploy page with the borrowed friend (Mordred), the stage previews and the way into battle.
/// </summary>
public class QuestTests
{
    /// <summary>From the home page to the quest page's first tab, the main chapters.</summary>
    static readonly string[] ToQuests = { "click questButton", "run 2" };

    /// <summary>From the main chapters to Border Village's first stage on the deploy page.</summary>
    static readonly string[] ToDeploy = { "click QuestSectionCard(Clone)", "run 1", "click 3-1", "run 2" };

    static string Names(string shown)
    {
        return string.Join(",", Regex.Matches(shown, "NameLabel \\[UILabel \"([^\"]*)\"\\]").Select(m => m.Groups[1].Value));
    }

    /// <summary>The chapter cards of the tab's page that show now, by name, top first.</summary>
    static string Chapters(Run run, string page)
    {
        return Names(run.Do("show " + page + "/recycleScrollView"));
    }

    [Fact]
    public void TheMainTabListsItsOpenChaptersWithBannersKeptInMemoryAndOnDisk()
    {
        string dir = Path.Combine(Path.GetTempPath(), "quest-" + Guid.NewGuid().ToString("N"));
        string first = null;
        Func<string, string, string> banner = (port, name) => Path.Combine(dir, "basebanner", ("http://127.0.0.1:" + port + "/files/banner/" + name).GetHashCode().ToString());
        // Another program holds the settings' port: the banners still come from this run's server.
        System.Net.Sockets.TcpListener other = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 18931);
        try { other.Start(); } catch (System.Net.Sockets.SocketException) { }
        try
        {
            using (Run run = new Run(dir))
            {
                first = run.Server.Port.ToString();
                Assert.NotEqual("18931", first);
                run.ToLobby();
                run.Do(ToQuests);
                string shown = run.Do("show QuestMAINPage");
                Assert.Equal("Border Village,Old Ruins,Prologue", Names(shown));
                Assert.Contains("NameLabel [UILabel \"Border Village\"]\n        InfoLabel [UILabel \"Goblins raid the border.\"]\n        MapTexture [UITexture]", shown);
                Assert.Contains("NameLabel [UILabel \"Prologue\"]\n        InfoLabel [UILabel \"Where it all began.\"]\n        ProgressLabel [UILabel \"100%\"]", shown);
                Assert.True(File.Exists(banner(first, "chapter2.png")) && File.Exists(banner(first, "chapter3.png")));
            }
            using (Run run = new Run(dir))
            {
                // The next start finds the banners on disk, by the hash of its own server's address: no server needed for them.
                string port = run.Server.Port.ToString();
                foreach (string name in new[] { "chapter2.png", "chapter3.png" })
                    if (port != first) File.Move(banner(first, name), banner(port, name));
                run.ToLobby();
                run.Do("server down");
                run.Do(ToQuests);
                Assert.Equal(2, Count(run.Do("show QuestMAINPage"), "MapTexture [UITexture]"));
                // Once shown they stay in memory, the disk's copies gone or not.
                File.Delete(banner(port, "chapter2.png"));
                File.Delete(banner(port, "chapter3.png"));
                Assert.Equal(2, Count(run.Do("call QuestPanel.openTabB", "run 1", "call QuestPanel.openTabA", "run 1", "show QuestMAINPage"), "MapTexture [UITexture]"));
            }
        }
        finally
        {
            other.Stop();
            Directory.Delete(dir, true);
        }
    }

    static int Count(string text, string part)
    {
        return text.Split(part).Length - 1;
    }

    [Fact]
    public void TheTogglesHideChaptersFullyClearedOrFullyPassed()
    {
        using (Run run = new Run())
        {
            // Prologue: its one level cleared (questComplete 0: [1, 1]). Old Ruins: four levels of
            // twelve cleared, its six stages passed (2: [4, 1, 1, 1, 1] and two more; the device has
            // asked for feedback at 2-6 already).
            run.Server.State["users"][0]["questComplete"]["2"].Add(1);
            run.Server.State["users"][0]["questComplete"]["2"].Add(1);
            run.Do("call ClientFlag.Set QuestPass 1");
            run.ToLobby();
            run.Do(ToQuests);
            run.Do("click completeBtn", "run 1");
            Assert.Equal("Border Village,Old Ruins", Chapters(run, "QuestMAINPage"));
            Assert.Contains("completeCheckSprite [UISprite]", run.Do("show QuestMAINPage"));
            run.Do("click completeBtn", "run 1", "click passedBtn", "run 1");
            Assert.Equal("Border Village", Chapters(run, "QuestMAINPage"));
            // While passed chapters are hidden, the other toggle is off.
            Assert.Equal("completeBtn is disabled\n", run.Do("click completeBtn"));
            // The choice stays, on the device, for the next opening.
            run.Do("call Keyboard.Press Escape", "run 1");
            run.Do(ToQuests);
            Assert.Equal("Border Village", Chapters(run, "QuestMAINPage"));
            Assert.Contains("passedCheckSprite [UISprite]", run.Do("show QuestMAINPage"));
            run.Do("click passedBtn", "run 1");
            Assert.Equal("Border Village,Old Ruins,Prologue", Chapters(run, "QuestMAINPage"));
        }
    }

    [Fact]
    public void EachTabListsTheChaptersItsRulesOpen()
    {
        using (Run run = new Run())
        {
            // Border Village cleared through its last stage opens Dark Forest.
            run.Server.State["users"][0]["questProgress"]["3"] = 1;
            run.ToLobby();
            run.Do(ToQuests);
            Assert.Equal("Dark Forest,Border Village,Old Ruins,Prologue", Chapters(run, "QuestMAINPage"));
            // Branch: the chapters of the units the player has (the Knight's, not the Paladin's).
            run.Do("call QuestPanel.openTabB", "run 1");
            Assert.Equal("The Knight's Oath", Chapters(run, "QuestBRANCHPage"));
            // Irregular: the chapters in their time window (not the hunt whose window has passed).
            run.Do("call QuestPanel.openTabC", "run 1");
            Assert.Equal("Harvest Festival", Chapters(run, "QuestIRREGULARPage"));
        }
    }

    [Fact]
    public void AChapterOpensItsStagesAndAStageItsPreviewWithTheBorrowedFriend()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            run.Do(ToQuests);
            string shown = run.Do("click QuestSectionCard(Clone)", "run 1", "show QuestStagePage");
            Assert.Contains("titleLabel [UILabel \"Border Village\"]\n  stageGrid [UIGrid]\n    3-1 [UILabel \"3-1\", UIEventListener]\n  BackButton", shown);
            // The deploy page lists the friends, each with the leader that may be borrowed.
            shown = run.Do("click 3-1", "run 2", "show DeployPage");
            Assert.Contains("stageLabel [UILabel \"3-1\"]", shown);
            Assert.Contains("U0101 [UnitsCard, UIRecycleScrollViewItem, UIEventListener]\n      headSprite [UISprite \"2003\"]\n      BorderSprite [UISprite \"circle_border_4\"]\n      NameLabel [UILabel \"Mordred\"]", shown);
            // The preview: 6 by 5 cells, the wall at 2,2, the two enemies, the team's three places and the
            // friend's; the turns and the turn bonus; the team's cards, the leader marked, no friend chosen.
            shown = run.Do("click previewButton", "run 1", "show QuestInfoPage");
            Assert.Equal(30, Count(shown, "[MapCellObject]"));
            Assert.Equal(1, Count(shown, "cell_block"));
            Assert.Equal(3, Count(shown, "team_place"));
            Assert.Equal(1, Count(shown, "friend_place"));
            Assert.Contains("charaSprite [UISprite \"enemy_4001\"]", shown);
            Assert.Contains("charaSprite [UISprite \"enemy_4002\"]", shown);
            Assert.Contains("Turnlabel [UILabel \"8\"]\n  RewardObj\n  TurnBonusLabel [UILabel \"Within 6 turns, defeat every enemy\"]", shown);
            Assert.Equal("Hero,Knight,Archer", Names(shown));
            Assert.Contains("IdentitySprite [UISprite \"leader\"]", shown);
            // Mordred chosen: his leader is the friend's card.
            shown = run.Do("call Keyboard.Press Escape", "run 1", "click U0101", "click previewButton", "run 1", "show QuestInfoPage/teammatesGrid");
            Assert.Equal("Hero,Knight,Archer,Mordred", Names(shown));
            Assert.Contains("friend [UnitsCard]\n    headSprite [UISprite \"2003\"]", shown);
            Assert.Contains("IdentitySprite [UISprite \"friend\"]", shown);
        }
    }

    [Fact]
    public void APreviewShowsBlockedCellsAndTheCellsUnderABigEnemy()
    {
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["questProgress"]["3"] = 1;
            run.Server.State["users"][0]["questProgress"]["4"] = 1;
            run.ToLobby();
            run.Do(ToQuests);
            string shown = run.Do("click QuestSectionCard(Clone)", "run 1", "show QuestStagePage/stageGrid");
            // Dark Forest's stages: the one cleared and the next.
            Assert.Contains("4-1 [UILabel \"4-1\", UIEventListener]\n  4-2 [UILabel \"4-2\", UIEventListener]", shown);
            shown = run.Do("click 4-2", "run 2", "click previewButton", "run 1", "show QuestInfoPage/mapRoot");
            // A wall (2,4) and a blocking decoration (2,0); the giant at 4,2 covers the eight cells around it.
            Assert.Equal(2, Count(shown, "cell_block"));
            Assert.Equal(1, Count(shown, "enemy_4901"));
            Assert.Equal(8, Count(shown, "enemy_body"));
            // No friend's place on this map: no friend's card, Mordred chosen or not.
            Assert.Equal("Hero,Knight,Archer", Names(run.Do("call Keyboard.Press Escape", "run 1", "click U0101", "click previewButton", "run 1", "show QuestInfoPage/teammatesGrid")));
        }
    }

    [Fact]
    public void TheKnightTeamsPreviewShowsTheStageAndTheTeamUpToSixCards()
    {
        using (Run run = new Run())
        {
            run.Server.State["users"][0]["guildID"] = "G0001";
            run.Server.State["users"][0]["guildJob"] = "member";
            foreach (int unit in new[] { 2002, 2003, 5001 }) run.Server.State["users"][0]["knightGVETeam"]["kt0"].Add(unit);
            run.ToLobby();
            run.Do("run 30", "click knightsGuildButton", "run 1");
            run.ClickThrough();
            run.Do("click dungeonTab", "run 2");
            run.ClickThrough();
            run.Do("click dungeonObj(Clone)", "click questInfoButton", "run 0.5");
            string shown = run.Do("show QuestKnightInfoPage");
            Assert.Equal(30, Count(shown, "[MapCellObject]"));
            Assert.Contains("charaSprite [UISprite \"enemy_4001\"]", shown);
            // The team's three places; the friend's place is none of a knight team's.
            Assert.Equal(3, Count(shown, "team_place"));
            Assert.Contains("ally.id:-2 ????", run.Log);
            Assert.Equal("Hero,Knight,Archer,Mage,Soldier", Names(shown));
        }
    }

    [Fact]
    public void FromThePreviewTheStagesBattleBeginsAndItsClearOpensTheNextChapter()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            run.Do(ToQuests);
            run.Do(ToDeploy);
            string shown = run.Do("click U0101", "click previewButton", "run 1", "click goButton", "run 5", "call StageMode.ComicClicked", "run 6", "show SceneController");
            Assert.Contains("TurnCaption [UILabel \"1/8\"]", shown);
            Assert.Contains("HPLabel [UILabel \"Hero_0 510/510\"]", shown);
            Assert.Contains("HPLabel [UILabel \"Goblin Shaman_5 200/200\"]", shown);
            Assert.Equal("{\"areaID\":3,\"stageID\":1,\"difficulty\":0,\"cost\":5,\"gold\":100,\"exp\":60,\"confirmed\":true,\"chest\":[]}", run.Holds("users.0.stageCache"));
            Assert.Equal("\"25\"", run.Holds("users.0.AP"));
            run.Do("call BattleLogic.InitRTable 1 2000",
                "click Grid_0_1", "click Grid_2_1", "run 3", "click Skill_0", "click Grid_3_1", "click Action_OK", "run 15",
                "click Grid_0_2", "click Grid_2_3", "run 3", "click Skill_0", "click Grid_3_3", "click Action_OK", "run 15",
                "click Grid_0_3", "click Grid_1_1", "run 3", "click Skill_6", "click Grid_3_1", "click Action_OK", "run 15");
            Assert.Contains("TitleLabel [UILabel \"Stage clear\"]", run.Do("show UIBattleResultScene"));
            // Back in the lobby, the quest pages closed: Border Village cleared opens Dark Forest.
            shown = run.Do("call StageClearPanel.OnClickOK", "run 3", "show");
            Assert.DoesNotContain("QuestPanel", shown);
            Assert.Equal("{\"0\":1,\"2\":6,\"3\":1}", run.Holds("users.0.questProgress"));
            run.Do(ToQuests);
            Assert.Equal("Dark Forest,Border Village,Old Ruins,Prologue", Chapters(run, "QuestMAINPage"));
            Assert.Contains("3-1 [UILabel \"3-1\", UIEventListener]\n      passedSprite", run.Do("click QuestSectionCard(Clone)#2", "run 1", "show QuestStagePage"));
        }
    }

    [Fact]
    public void TheServerRefusesAStageNotYetOpenOrWithoutTheAP()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            run.Do(ToQuests);
            run.Do(ToDeploy);
            // Dark Forest's second stage before its first is cleared.
            string shown = run.Do("call DeployPage.SetStage 4 2 0", "click goButton", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"Clear the stages before this one first.\"]", shown);
            Assert.Contains("DeployPage [DeployPage]", shown);
            Assert.Equal("3", run.Holds("users.0.stageCache.areaID"));
            // 3 AP left; the stage costs 5.
            run.Server.State["users"][0]["AP"] = "3";
            shown = run.Do("click okButton", "call DeployPage.SetStage 3 1 0", "click goButton", "run 1", "show");
            Assert.Contains("messageLabel [UILabel \"Not enough AP.\"]", shown);
            Assert.DoesNotContain("StageMode", shown);
        }
    }
}
