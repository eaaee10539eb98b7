/*
 * Drives the game through a Run, which reaches the lobby with ToLobby and then takes text commands
 * in Do: set and call reach fields and methods by name, click presses an object, run lets virtual
 * time pass, and show prints part of the scene with its components and label texts. Each test
 * builds a fresh Run, brings it into a battle, plays or forces a situation, and then checks the
 * printed scene, the [Battle] lines in Log, and what the server saw. Calls counts a request, and
 * Holds gives a value of the server state as JSON text, so strings keep their quotes.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The battle: the Stage scene with the stage of QuestPassData (area 3, stage 1: the player's
/// team of Hero, Knight and Archer on the left, a Goblin at 3,1 and a Goblin Shaman at 3,3, a
/// wall at 2,2), the player's and the enemies' turns, the result, the menus; the tutorial.
/// </summary>
public class BattleTests
{
    /// <summary>From the lobby into the stage, up to the player's first turn; the rolls seeded.</summary>
    static readonly string[] ToStage = {
        "set QuestPassData.AreaID 3", "set QuestPassData.StageID 1", "call InitPrefab.GoStageScene",
        "run 5", "call StageMode.ComicClicked", "run 6", "call BattleLogic.InitRTable 1 2000" };

    /// <summary>Hero to 2,1 and Slash on the Goblin: a hit, countered (seed 1).</summary>
    static readonly string[] HeroSlashesGoblin = {
        "click Grid_0_1", "click Grid_2_1", "run 3", "click Skill_0", "click Grid_3_1", "click Action_OK", "run 15" };

    /// <summary>
    /// Every test that starts from the lobby comes through here, so a change to ToStage moves all
    /// of them. Afterwards the first of the player's eight turns is waiting and the rolls come from
    /// seed 1.
    /// </summary>
    static Run InStage()
    {
        Run run = new Run();
        run.ToLobby();
        run.Do(ToStage);
        return run;
    }

    /// <summary>
    /// Cuts the HP label line out of a unit's panel, quotes included, e.g. HPLabel [UILabel
    /// "Goblin_3 54/250"]. Callers can then match "name cur/max" without the rest of the panel.
    /// With no label the match value is an empty string, which fails the callers' Contains.
    /// </summary>
    static string Hp(Run run, string unit)
    {
        return Regex.Match(run.Do("show Panel_" + unit), "HPLabel \\[UILabel \"[^\"]*\"\\]").Value;
    }

    [Fact]
    public void StageLoadsTheChosenStagePaysItsAPAndBeginsThePlayersTurn()
    {
        using (Run run = InStage())
        {
            // The caption reads turn/limit: 1/8 is the first of eight turns.
            string shown = run.Do("show SceneController");
            Assert.Contains("TurnCaption [UILabel \"1/8\"]", shown);
            Assert.Contains("TurnBanner [UILabel \"Player turn\"]", shown);
            Assert.Contains("ActionCaption [UILabel \"Choose a unit\"]", shown);
            foreach (string unit in new[] { "Hero_0", "Knight_1", "Archer_2", "Goblin_3", "Goblin Shaman_4" })
                Assert.Contains("Panel_" + unit, shown);
            Assert.Equal("Knight_1", run.Do("call SceneController.GetUnit 0,2").Trim());
            Assert.Equal("Goblin_3", run.Do("call SceneController.GetUnit 3,1").Trim());
            // One ConfirmCreateStage request paid for the stage. AP is held as a JSON string,
            // hence the quoted "25".
            Assert.Equal(1, run.Calls("ConfirmCreateStage"));
            Assert.Equal("\"25\"", run.Holds("users.0.AP"));
            Assert.Equal("true", run.Holds("users.0.stageCache.confirmed"));
        }
    }

    [Fact]
    public void ABattleLeftAndEnteredAgainGoesOnFromItsSaveWithoutPayingItsAPAgain()
    {
        using (Run run = InStage())
        {
            // Ends turn 1 and lets the enemies play it out. It then loads the lobby scene
            // directly, which leaves the battle unfinished and its saved stageCache in place.
            run.Do("call SceneController.EndTurn", "run 40", "load UISystem", "run 10");
            run.Do(ToStage);
            Assert.Contains("TurnCaption [UILabel \"2/8\"]", run.Do("show SceneController"));
            // Entering again sends a second ConfirmCreateStage, yet AP stays at 25 and the saved
            // turn 2 comes back rather than a fresh 1/8.
            Assert.Equal(2, run.Calls("ConfirmCreateStage"));
            Assert.Equal("\"25\"", run.Holds("users.0.AP"));
        }
    }

    [Fact]
    public void PlayerSelectsAUnitMovesItAndAttacksThenEndsTheTurnByStaying()
    {
        using (Run run = InStage())
        {
            // The Hero at 0,1 lights 14 cells. The count is the number of MoveCell markers in the
            // printed map.
            Assert.Equal(14, Regex.Matches(run.Do("click Grid_0_1", "show Map"), "MoveCell").Count);
            // Clicking a lit cell moves the selected unit; run 3 lets the walk finish before the
            // action list is read.
            string actions = run.Do("click Grid_2_1", "run 3", "show panelInfo/actionList");
            Assert.Equal("Hero_0", run.Do("call SceneController.GetUnit 2,1").Trim());
            Assert.Contains("Skill_0 [ActionButton, UIButton, Collider]\n    cap [UILabel \"Slash\"]", actions);
            Assert.Contains("Skill_9", actions);
            Assert.Contains("Action_Stay", actions);
            run.Do("click Skill_0");
            Assert.Contains("SkillCell", run.Do("show Grid_3_1"));
            Assert.Contains("Action_OK", run.Do("click Grid_3_1", "show panelInfo/actionList"));
            run.Do("click Action_OK", "run 15");
            // Seed 1 takes the Goblin from 250 to 54, a loss of 196.
            Assert.Contains("\"Goblin_3 54/250\"", Hp(run, "Goblin_3"));
            Assert.Contains("Thumb_Hero_0 [UISprite \"thumb_acted\"]", run.Do("show BattleThumbnail"));
            // Each remaining unit is selected and then given its own cell as the move, which opens
            // its action list without moving it. Once the last unit stays, the enemy turn starts
            // without an EndTurn call.
            run.Do("click Grid_0_2", "click Grid_0_2", "click Action_Stay", "click Grid_0_3", "click Grid_0_3", "click Action_Stay", "run 0.5");
            Assert.Contains("TurnBanner [UILabel \"Enemy turn\"]", run.Do("show panelInfo"));
        }
    }

    [Fact]
    public void EnemiesActByTheirAIDamageAndZoneBuffsApply()
    {
        using (Run run = InStage())
        {
            run.Do(HeroSlashesGoblin);
            // The knight lays Holy Ground (Blessing: +50 HP a turn) over the Hero; the archer stays.
            run.Do("click Grid_0_2", "click Grid_0_2", "click Skill_7", "click Grid_1_1", "click Action_OK", "run 10");
            Assert.Contains("Hero_0: Blessing", run.Do("call StageMode.OpenTotalBuffView", "show UIBuffViewObject"));
            run.Do("call StageMode.CloseBuffView", "click Grid_0_3", "click Grid_0_3", "click Action_Stay", "run 40");
            // The Goblin (aggressive) went for the Archer and missed; the Shaman (a healer) healed it.
            Assert.Contains("[Battle] Archer_2 Flee Miss", run.Log);
            // The 54 left after the Slash plus the Shaman's 111 gives 165 of 250.
            Assert.Contains("[Battle] Goblin_3 Heal +111 HP 165/250", run.Log);
            // The Hero ends the enemy turn at its full 510.
            Assert.Contains("\"Hero_0 510/510\"", Hp(run, "Hero_0"));
            Assert.Contains("TurnCaption [UILabel \"2/8\"]", run.Do("show panelInfo"));
        }
    }

    [Fact]
    public void ClearingTheStageCommitsTheWinAndShowsTheRewardThenOKGoesToTheLobby()
    {
        using (Run run = InStage())
        {
            run.Do(HeroSlashesGoblin);
            // The Knight walks to 2,3 and slashes the Shaman at 3,3. The Archer then moves to 1,1
            // and uses Skill_6 on the Goblin at 3,1. With both enemies down, the result screen
            // opens.
            run.Do("click Grid_0_2", "click Grid_2_3", "run 3", "click Skill_0", "click Grid_3_3", "click Action_OK", "run 15");
            run.Do("click Grid_0_3", "click Grid_1_1", "run 3", "click Skill_6", "click Grid_3_1", "click Action_OK", "run 15");
            string result = run.Do("show UIBattleResultScene");
            Assert.Contains("TitleLabel [UILabel \"Stage clear\"]", result);
            Assert.Contains("RewardLabel [UILabel \"Gold 100  EXP 60\"]", result);
            // The win is committed once. Area 3 records [1,1], gold rises from 5000 by the 100
            // reward to 5100, the Hero's exp reaches 1860, and the saved battle is cleared.
            Assert.Equal(1, run.Calls("CommitBattleResult"));
            Assert.Equal("[1,1]", run.Holds("users.0.questComplete.3"));
            Assert.Equal("5100", run.Holds("users.0.gold"));
            Assert.Equal("1860", run.Holds("users.0.units.0.exp"));
            Assert.Equal("null", run.Holds("users.0.stageCache"));
            // The knight's Slash came from the stock of two: one is left.
            Assert.Equal("1", run.Holds("users.0.skills.0.num"));
            // OK on the result panel returns to the lobby, seen as the HomePage object in the full
            // scene print.
            Assert.Contains("HomePage [HomePage]", run.Do("call StageClearPanel.OnClickOK", "run 3", "show"));
        }
    }

    [Fact]
    public void RetreatFromThePauseMenuCommitsALossAndReturnsToTheLobby()
    {
        using (Run run = InStage())
        {
            Assert.Contains("UIMenuObject [UIPanel]", run.Do("call StageMode.OpenMenu", "run 1", "show StageMode"));
            Assert.Contains("messageLabel [UILabel \"Leave the battle? It counts as lost.\"]", run.Do("call StageMode.Exit", "show MsgBox"));
            // Only the okButton of the confirmation box leaves the battle. It commits a loss: gold
            // stays 5000, no area 3 entry appears and the save is dropped.
            string shown = run.Do("click okButton", "run 6", "show");
            Assert.Contains("HomePage [HomePage]", shown);
            Assert.DoesNotContain("SceneController", shown);
            Assert.Equal(1, run.Calls("CommitBattleResult"));
            Assert.Equal("null", run.Holds("users.0.stageCache"));
            Assert.Equal("5000", run.Holds("users.0.gold"));
            Assert.DoesNotContain("\"3\"", run.Holds("users.0.questComplete"));
        }
    }

    [Fact]
    public void PauseMenuAndBuffViewsOpenAndClose()
    {
        using (Run run = InStage())
        {
            // Escape toggles the pause menu: the first press opens it and the second closes it.
            Assert.Contains("UIMenuObject", run.Do("call Keyboard.Press Escape", "run 1", "show StageMode"));
            Assert.DoesNotContain("UIMenuObject", run.Do("call Keyboard.Press Escape", "run 1", "show StageMode"));
            Assert.Contains("UIBuffRelationObject [UIPanel]", run.Do("call StageMode.OpenBuffRelation", "run 1", "show StageMode"));
            Assert.DoesNotContain("UIBuffRelationObject", run.Do("call StageMode.CloseBuffRelation", "run 1", "show StageMode"));
            // The Hero puts Guard Down (Weaken) on the Goblin; the unit view shows the selected unit's buffs.
            run.Do("click Grid_0_1", "click Grid_2_1", "run 3", "click Skill_9", "click Grid_3_1", "click Action_OK", "run 15", "click Grid_0_2");
            Assert.Contains("TitleLabel [UILabel \"Knight_1\"]", run.Do("call StageMode.OpenUnitBuffView", "show UIBuffViewObject"));
            Assert.DoesNotContain("UIBuffViewObject", run.Do("call StageMode.CloseBuffView", "run 1", "show StageMode"));
            Assert.Contains("BuffLabel [UILabel \"Goblin_3: Guard Down 2\"]", run.Do("call StageMode.OpenTotalBuffView", "show UIBuffViewObject"));
        }
    }

    [Fact]
    public void TutorialFromTheTitleIsAStageWithoutTheServer()
    {
        using (Run run = new Run())
        {
            // InitMode.Go and the okButton on the title screen start the tutorial with no lobby.
            // Its stage has six turns and sends no ConfirmCreateStage request.
            run.Do("run 8", "call InitMode.Go", "click okButton", "run 5", "call StageMode.ComicClicked", "run 8");
            string shown = run.Do("show SceneController");
            Assert.Contains("TurnCaption [UILabel \"1/6\"]", shown);
            Assert.Contains("Panel_Hero_0", shown);
            Assert.Contains("Panel_Mage_1", shown);
            Assert.Contains("Panel_Goblin_3", shown);
            Assert.Equal(0, run.Calls("ConfirmCreateStage"));
        }
    }

    // ---- the rules the battle rests on ----------------------------------------------------------

    [Fact]
    public void MoveRangeKeepsToStepsAroundWallsAndEnemiesAndTheUnitWalksItsPath()
    {
        using (Run run = InStage())
        {
            // Selecting the Knight at 0,2 prints its move range.
            string map = run.Do("click Grid_0_2", "show Map");
            // Four steps: not the wall (2,2), nor the Goblin's cell, nor 3,2 (only past the enemies);
            // the Hero's cell (a friend) may be passed; 2,4 is a step up.
            Assert.DoesNotMatch("Grid_2_2 \\[Grid\\]\n    MoveCell", map);
            Assert.DoesNotMatch("Grid_3_1 \\[Grid\\]\n    MoveCell", map);
            Assert.DoesNotMatch("Grid_3_2 \\[Grid\\]\n    MoveCell", map);
            Assert.Matches("Grid_0_1 \\[Grid\\]\n    MoveCell", map);
            Assert.Matches("Grid_2_4 \\[Grid\\]\n    MoveCell", map);
            // A cell out of range is refused; a lit one behind the wall is reached around it.
            Assert.Equal("null", run.Do("click Grid_3_2", "run 3", "call SceneController.GetUnit 3,2").Trim());
            Assert.Equal("Knight_1", run.Do("click Grid_2_3", "run 3", "call SceneController.GetUnit 2,3").Trim());
            Assert.Equal("null", run.Do("call SceneController.GetUnit 0,2").Trim());
        }
    }

    [Fact]
    public void PredictedDamageIsTheHitAndAreaScoresCountFoesForAndFriendsAgainst()
    {
        using (Run run = InStage())
        {
            // The Shaman's Fire (a blast of radius 1): all three of the player's units, or one.
            Assert.Equal("3", run.Do("call AI.SkillAOEScore \"Goblin Shaman_4\" 1 3,3 0,2").Trim());
            Assert.Equal("1", run.Do("call AI.SkillAOEScore \"Goblin Shaman_4\" 1 3,3 1,1").Trim());
            // The Knight's Holy Ground around itself: its own cell and the Hero's count against it.
            Assert.Equal("-3.8", run.Do("call AI.SkillAOEScore Knight_1 0 0,2 0,1").Trim());
            // The predicted Slash from 2,1 on the Goblin at 3,1 is 131. With seed 5 the real hit
            // matches it: 250 - 131 = 119.
            Assert.Equal("131", run.Do("call AI.SkillAOEDamage Hero_0 0 2,1 3,1").Trim());
            run.Do("call BattleLogic.InitRTable 5 2000", "click Grid_0_1", "click Grid_2_1", "run 3", "click Skill_0", "click Grid_3_1", "click Action_OK", "run 15");
            Assert.Contains("[Battle] Goblin_3 Damage -131 HP 119/250", run.Log);
        }
    }

    [Fact]
    public void SkillsNeedTheSidesMoraleAndTheirCooldownAndTheAIUsesOnlyUnlimitedOnes()
    {
        using (Run run = InStage())
        {
            // Holy Ground costs 5 morale; the side starts with none.
            Assert.Equal("False", run.Do("call Unit#2.CanSkillCast 7").Trim());
            // The AI plays a unit of the player's only with its unlimited (fixed) skills.
            Assert.Equal("True", run.Do("call AI.AISkillUsageAllowed Knight_1 7 0").Trim());
            Assert.Equal("False", run.Do("call AI.AISkillUsageAllowed Knight_1 0 2").Trim());
            run.Do(HeroSlashesGoblin);
            // After the Slash the side holds 7 morale, more than Holy Ground's cost of 5.
            Assert.Contains("MoraleCaption [UILabel \"7\"]", run.Do("show panelInfo"));
            string actions = run.Do("click Grid_0_2", "click Grid_0_2", "show panelInfo/actionList");
            Assert.Contains("Skill_7 [ActionButton, UIButton, Collider]", actions);
            Assert.Contains("Num [UILabel \"x2\"]", actions);
            run.Do("click Skill_7", "click Grid_1_1", "click Action_OK", "run 10", "click Grid_0_3", "click Grid_0_3", "click Action_Stay", "run 40");
            // Three turns of cooldown: two left at the next turn.
            actions = run.Do("click Grid_0_2", "click Grid_0_2", "show panelInfo/actionList");
            // Three turns of cooldown less the one that has passed leaves two, shown in the
            // caption, and the button is disabled.
            Assert.Contains("Skill_7 [ActionButton, UIButton disabled, Collider]\n    cap [UILabel \"Holy Ground (2)\"]", actions);
        }
    }

    [Fact]
    public void TurnsGoFromThePlayerToTheEnemiesAndBackAndTakeNoInputMeanwhile()
    {
        using (Run run = InStage())
        {
            // During the enemies' play the counter stays at 1/8, and clicks on the player's units
            // light no cells.
            string shown = run.Do("call SceneController.EndTurn", "run 0.5", "show panelInfo");
            Assert.Contains("TurnBanner [UILabel \"Enemy turn\"]", shown);
            Assert.Contains("TurnCaption [UILabel \"1/8\"]", shown);
            Assert.DoesNotContain("MoveCell", run.Do("click Grid_0_1", "show Map"));
            // Once the enemies finish, the counter moves to 2/8 and input works again.
            shown = run.Do("run 40", "show panelInfo");
            Assert.Contains("TurnBanner [UILabel \"Player turn\"]", shown);
            Assert.Contains("TurnCaption [UILabel \"2/8\"]", shown);
            Assert.Contains("MoveCell", run.Do("click Grid_0_1", "show Map"));
        }
    }

    [Fact]
    public void EnemyTurnsGoOnPastTheWallThatTheirSkillsDoNotTarget()
    {
        using (Run run = InStage())
        {
            // Seed 2: an enemy weighs a skill whose range takes in the wall (2,2), which it cannot aim at.
            run.Do("call BattleLogic.InitRTable 2 2000");
            // Three EndTurn cycles take the game from turn 1 to turn 4. An exception during the
            // enemies' turns would show up in Log.
            for (int i = 0; i < 3; i++)
                run.Do("call SceneController.EndTurn", "run 40");
            Assert.Contains("TurnCaption [UILabel \"4/8\"]", run.Do("show panelInfo"));
            Assert.DoesNotContain("Exception", run.Log);
        }
    }

    [Fact]
    public void TheFriendChosenOnTheDeployPageStandsAtTheFriendsPlaceAtHisLevelAndThePlayerMovesHim()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            // Goes through the quest screens to stage 3-1 and picks the friend card U0101 before
            // pressing go.
            run.Do("click questButton", "run 2", "click QuestSectionCard(Clone)", "run 1", "click 3-1", "run 2",
                "click U0101", "click goButton", "run 5", "call StageMode.ComicClicked", "run 6");
            // Mordred's leader, his Mage (300 exp: 312 HP, a level-1 Mage has 300), at the stage's -2 place.
            Assert.Equal("Mage_3", run.Do("call SceneController.GetUnit 1,2").Trim());
            Assert.Contains("\"Mage_3 312/312\"", Hp(run, "Mage_3"));
            run.Do("click Grid_1_2", "click Grid_1_1", "run 3", "click Action_Stay");
            // The friend moves and acts under the player's control, like the team's own units.
            Assert.Equal("Mage_3", run.Do("call SceneController.GetUnit 1,1").Trim());
            Assert.Contains("Thumb_Mage_3 [UISprite \"thumb_acted\"]", run.Do("show BattleThumbnail"));
        }
    }

    [Fact]
    public void AWinWithABorrowedFriendGivesNoExperienceToThePlayersOwnUnitOfItsId()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            run.Do("click questButton", "run 2", "click QuestSectionCard(Clone)", "run 1", "click 3-1", "run 2",
                "click U0101", "click goButton", "run 5", "call StageMode.ComicClicked", "run 6", "call BattleLogic.InitRTable 1 2000");
            run.Do(HeroSlashesGoblin);
            run.Do("click Grid_0_2", "click Grid_2_3", "run 3", "click Skill_0", "click Grid_3_3", "click Action_OK", "run 15");
            run.Do("click Grid_0_3", "click Grid_1_1", "run 3", "click Skill_6", "click Grid_3_1", "click Action_OK", "run 15");
            Assert.Contains("TitleLabel [UILabel \"Stage clear\"]", run.Do("show UIBattleResultScene"));
            // The Hero's exp gain matches the win without a friend.
            Assert.Equal("1860", run.Holds("users.0.units.0.exp"));
            // The player's own Mage stayed home; the friend's Mage fought.
            Assert.StartsWith("{\"id\":2003,\"exp\":0,", run.Holds("users.0.units.3"));
        }
    }

    [Fact]
    public void AGuildDungeonZonesFightFieldsTheCommittedKnightTeam()
    {
        using (Run run = new Run())
        {
            // Server state set before ToLobby is what the client loads: membership of guild G0001
            // and unit 2003 added to team kt0.
            run.Server.State["users"][0]["guildID"] = "G0001";
            run.Server.State["users"][0]["guildJob"] = "member";
            run.Server.State["users"][0]["knightGVETeam"]["kt0"].Add(2003);
            run.ToLobby();
            run.Do("run 30", "click knightsGuildButton", "run 1", "click dungeonTab", "run 2", "click dungeonObj(Clone)",
                "click goButton", "run 5", "call StageMode.ComicClicked", "run 6");
            // Hero, Knight and Mage, not the quest team's Archer.
            string shown = run.Do("show UnitPanelLayer");
            Assert.Contains("Panel_Mage_2", shown);
            Assert.DoesNotContain("Archer", shown);
        }
    }

    [Fact]
    public void ASongRaisesItsSidesAttackATacticalSkillWaitsForItsCutsceneAndBlinkEndsTheAction()
    {
        using (Run run = InStage())
        {
            // The Archer's Battle Hymn (+30% attack): the Hero's Slash would do 180, not 131.
            run.Do("click Grid_0_3", "click Grid_0_3", "click Skill_10", "click Grid_0_1", "click Action_OK", "run 10");
            Assert.Equal("180", run.Do("call AI.SkillAOEDamage Hero_0 0 2,1 3,1").Trim());
            // The Hero's Skill_12 toward 1,1 uses up its action, as the acted thumbnail shows.
            run.Do("click Grid_0_1", "click Grid_0_1", "click Skill_12", "click Grid_1_1", "click Action_OK", "run 5");
            Assert.Contains("Thumb_Hero_0 [UISprite \"thumb_acted\"]", run.Do("show BattleThumbnail"));
            // The Knight's Pincer Order hits once its cutscene (what its animation would end) is over.
            run.Do("click Grid_0_2", "click Grid_2_3", "run 3", "click Skill_11", "click Grid_3_3", "click Action_OK", "run 5");
            Assert.Contains("PincerOrder(Clone) [CutsceneAction]", run.Do("show"));
            Assert.DoesNotContain("Goblin Shaman_4 Damage", run.Log);
            // While the cutscene object stands, no damage is logged; calling its OnFinish lets the
            // skill land.
            run.Do("call CutsceneAction.OnFinish", "run 10");
            Assert.Contains("[Battle] Goblin Shaman_4 Damage -292", run.Log);
            // The singer, not hit meanwhile, keeps singing or stops at its next action.
            Assert.Contains("Action_KeepSinging", run.Do("run 40", "click Grid_0_3", "click Grid_0_3", "show panelInfo/actionList"));
        }
    }

    [Fact]
    public void PassingTheTurnLimitLosesAndTheLossIsCommitted()
    {
        using (Run run = InStage())
        {
            // Turn 9 is past the limit of eight, so the check declares a loss and commits it. Gold
            // stays at 5000 and the save is cleared.
            run.Do("set SceneController.gameState.TurnCount 9", "call SceneController.CheckWinLoseCondition", "run 3");
            Assert.Contains("TitleLabel [UILabel \"Stage failed\"]", run.Do("show UIBattleResultScene"));
            Assert.Equal(1, run.Calls("CommitBattleResult"));
            Assert.Equal("5000", run.Holds("users.0.gold"));
            Assert.Equal("null", run.Holds("users.0.stageCache"));
        }
    }

    [Fact]
    public void TutorialIsLostWhenTheHeroFallsAndWonWhenTheGoblinsDo()
    {
        // Each outcome is played from a new Run, so both start from the same tutorial state.
        string[] toTutorial = { "run 8", "call InitMode.Go", "click okButton", "run 5", "call StageMode.ComicClicked", "run 8" };
        using (Run run = new Run())
        {
            run.Do(toTutorial);
            // One goblin down is not yet a win.
            run.Do("call Unit.Death Goblin_2", "call SceneController.CheckWinLoseCondition", "run 3");
            Assert.DoesNotContain("UIBattleResultScene", run.Do("show"));
            run.Do("call Unit.Death Hero_0", "call SceneController.CheckWinLoseCondition", "run 3");
            Assert.Contains("TitleLabel [UILabel \"Stage failed\"]", run.Do("show UIBattleResultScene"));
        }
        using (Run run = new Run())
        {
            run.Do(toTutorial);
            run.Do("call Unit.Death Goblin_2", "call Unit.Death Goblin_3", "call SceneController.CheckWinLoseCondition", "run 3");
            Assert.Contains("TitleLabel [UILabel \"Stage clear\"]", run.Do("show UIBattleResultScene"));
            // The tutorial's win sends no CommitBattleResult request.
            Assert.Equal(0, run.Calls("CommitBattleResult"));
        }
    }
}
