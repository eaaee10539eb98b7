using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The stage preview editor (area 9, stage 1 "Old Road": 6 x 5 cells, a road along y 0, the giant
/// Gianthor at 4,2 covering 3..5 x 1..3, the player's team on the left), playing the previewed
/// stage, the unit preview and the event editor. Each run writes its own copy of the assets.
/// </summary>
public class PreviewTests
{
    static readonly string[] OpenOldRoad = { "set QuestPassData.AreaID 9", "set QuestPassData.StageID 2", "load StagePreview", "run 3" };

    static string BuildFile(string path)
    {
        return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path));
    }

    static Run Editor()
    {
        Run run = new Run(ownAssets: true);
        run.Do(OpenOldRoad);
        return run;
    }

    /// <summary>The first arrow selects 0,0; then each moves the selection one cell.</summary>
    static string[] Select(int x, int y)
    {
        string[] keys = new string[1 + x + y];
        keys[0] = "call Keyboard.Press RightArrow";
        for (int i = 1; i < keys.Length; i++) keys[i] = "call Keyboard.Press " + (i <= x ? "RightArrow" : "UpArrow");
        return keys;
    }

    static string Stage(Run run)
    {
        return run.Do("call QuestPreviewObject.ForceLoadQuests 9");
    }

    [Fact]
    public void EditorPlacesAndMovesUnitsRaisesATileAddsADecorAndOutputWritesThemBack()
    {
        using (Run run = Editor())
        {
            run.Do(Select(2, 1));
            run.Do("set StagePreviewMode.assertLabel 4001", "call Keyboard.Press E", "call Keyboard.Press U");
            run.Do("call Keyboard.Press LeftShift", "set StagePreviewMode.assertLabel o1", "call Keyboard.Press KeypadPlus", "call Keyboard.Press R");
            Assert.Contains("modeLabel [UILabel \"decor\"]", run.Do("show modeLabel"));
            // Gianthor moves from 4,2 to 4,1: taken off there, put here.
            run.Do("call Keyboard.Press LeftShift", "call Keyboard.Press LeftShift", "call Keyboard.Press RightArrow", "call Keyboard.Press RightArrow", "call Keyboard.Press UpArrow", "call Keyboard.Press Q");
            run.Do("call Keyboard.Press DownArrow", "set StagePreviewMode.assertLabel 4901", "call Keyboard.Press E");
            run.Do("call StagePreviewMode.output", "run 0.1");
            Assert.Contains("MsgPanel [UIPanel, UILabel \"儲存成功\"]", run.Do("show MsgPanel"));

            string shown = run.Do("call StagePreviewMode.ChangeStagePreview", "run 3", "show TileRoot");
            Assert.Contains("t2_2_1 [PreviewGrid]", shown);
            Assert.Contains("o1(Clone)", shown);
            Assert.Equal(2, Regex.Matches(shown, "Unit_").Count);
            string stage = Stage(run);
            Assert.Contains("\"enemys\":[{\"id\":4001,\"x\":2,\"y\":1,\"dir\":6,", stage);
            Assert.Contains("{\"id\":4901,\"x\":4,\"y\":1,\"dir\":6,", stage);
            Assert.Contains("{\"id\":1,\"x\":2,\"y\":1,\"dir\":7,\"block\":0}", stage);
            Assert.Contains("\"map\":[1,1,1,1,1,1,1,1,1,1,1,2,1,", stage);
            // The build's own file is untouched: the run wrote its copy.
            string build = BuildFile("Resources/StaticData/QuestData/9.txt");
            Assert.Contains("{\"id\":4901,\"x\":4,\"y\":2,", build);
            Assert.DoesNotContain("\"x\":2,\"y\":1,", build);
        }
    }

    [Fact]
    public void OutputReplacesOnlyItsStageAndKeepsTheFileReadableByTheBattle()
    {
        using (Run run = Editor())
        {
            string meadow = Regex.Match(Stage(run), "^\\[(\\{.*?\"name\":\"Meadow\".*?\\}),\\{\"id\":2").Groups[1].Value;
            Assert.NotEqual("", meadow);
            run.Do("call StagePreviewMode.output");
            string after = Stage(run);
            Assert.StartsWith("[" + meadow + ",", after);
            // An element other than a road or a wall becomes a decoration of its cell.
            Assert.Contains("{\"id\":5,\"x\":2,\"y\":4,\"dir\":6,\"block\":0}", after);
            // The battle reads the written stage: its cells, walls and units.
            string battle = run.Do("call QuestObject.ForceLoadQuests 9");
            Assert.Contains("\"map_element\":[1,0,0,0,99,1,0,0,0,0,1,0,0,0,0,", battle);
            Assert.Contains("{\"id\":4901,\"x\":4,\"y\":2,\"dir\":6,\"levels\":[3,4,5]", battle);
            // Meadow is not the file's last stage (area 1 has two): its output keeps Old Road.
            run.Do("set QuestPassData.StageID 1", "load StagePreview", "run 3", "call StagePreviewMode.output");
            Assert.Contains("\"name\":\"Old Road\"", Stage(run));
        }
    }

    [Fact]
    public void GrowingTheMapAtItsNearEdgeShiftsTheCellsAndReloadsFromTheFile()
    {
        using (Run run = Editor())
        {
            run.Do(Select(0, 2));
            run.Do("call Keyboard.Press G", "run 3");
            string stage = Stage(run);
            Assert.Contains("\"width\":7,\"height\":5", stage);
            Assert.Contains("{\"id\":4901,\"x\":5,\"y\":2,", stage);
            Assert.Contains("{\"id\":7,\"x\":6,\"y\":0,\"dir\":4,", stage);
            string shown = run.Do("show TileRoot");
            Assert.Contains("t1_6_3", shown);
            Assert.Contains("r1_1(Clone)", shown);
        }
    }

    [Fact]
    public void AnAreaWithoutAFileIsMadeFromTheNewAreaPanelAndOpened()
    {
        using (Run run = Editor())
        {
            run.Do("set StagePreviewMode.InputAreaId 12", "set StagePreviewMode.InputStageId 1", "call StagePreviewMode.ChangeStagePreview", "click YES");
            string shown = run.Do("click EditPanel/NewPanelPrefab/createButton", "run 3", "show TileRoot");
            Assert.Contains("t1_3_3", shown);
            Assert.DoesNotContain("t1_4_", shown);
            Assert.Contains("\"name\":\"New\"", run.Do("call QuestPreviewObject.ForceLoadQuests 12"));
        }
    }

    [Fact]
    public void AfterTheDownloadsTheEditorTakesItsUnitsAndAVillageAreaItsTilesFromTheBundles()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.ToLobby();
            run.Do(OpenOldRoad);
            run.Do(Select(2, 1));
            Assert.Contains("4001(Clone)", run.Do("set StagePreviewMode.assertLabel 4001", "call Keyboard.Press E", "show TileRoot"));
            run.Do("set StagePreviewMode.InputAreaId 12", "set StagePreviewMode.InputStageId 1", "call StagePreviewMode.ChangeStagePreview", "click YES");
            Assert.Contains("t1_3_3", run.Do("click EditPanel/NewPanelPrefab/createButton", "run 3", "show TileRoot"));
            Assert.Contains("Load Asset Bundle: Tiles_Village.sheenaAssetBundle", run.Log);
        }
    }

    [Fact]
    public void AfterTheDownloadsACampaignStageTakesItsGrassTilesAndItsEditsAreWrittenBack()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.ToLobby();
            string shown = run.Do("set QuestPassData.AreaID 3", "set QuestPassData.StageID 1", "load StagePreview", "run 3", "show TileRoot");
            Assert.Contains("t2_2_4", shown);
            Assert.Contains("Goblin_3", shown);
            Assert.DoesNotContain("Exception", run.Log);
            run.Do(Select(1, 0));
            run.Do("call Keyboard.Press U", "set StagePreviewMode.assertLabel 4002", "call Keyboard.Press E", "call StagePreviewMode.output", "call StagePreviewMode.ChangeStagePreview", "run 3");
            Assert.Contains("t2_1_0", run.Do("show TileRoot"));
            Assert.Contains("\"enemys\":[{\"id\":4002,\"x\":1,\"y\":0,", run.Do("call QuestPreviewObject.ForceLoadQuests 3"));
            // A stage before the area's last is written back alone: 2-3 keeps 2-4 to 2-6 after it.
            run.Do("set QuestPassData.AreaID 2", "set QuestPassData.StageID 3", "load StagePreview", "run 3", "call StagePreviewMode.output");
            Assert.Contains("\"name\":\"2-6\"", run.Do("call QuestPreviewObject.ForceLoadQuests 2"));
        }
    }

    [Fact]
    public void RoadPiecesFollowTheRoadCellsBesideThemAtTheSameHeight()
    {
        using (Run run = Editor())
        {
            // The road along y 0 (0..2): two ends and a straight piece.
            string shown = run.Do("show TileRoot");
            Assert.Contains("r1_1(Clone)", shown);
            Assert.Contains("r2(Clone)", shown);
            Assert.Contains("r1_3(Clone)", shown);
            // A road cell above 1,0 makes a tee there and an end above it.
            run.Do(Select(1, 1));
            run.Do("call Keyboard.Press V");
            shown = run.Do("show TileRoot");
            Assert.Contains("r4(Clone)", shown);
            Assert.Contains("r1_4(Clone)", shown);
            // Raised, it joins nothing: a lone piece; the tee is a straight piece again.
            run.Do("call Keyboard.Press U");
            shown = run.Do("show TileRoot");
            Assert.Contains("r0(Clone)", shown);
            Assert.DoesNotContain("r4(Clone)", shown);
        }
    }

    [Fact]
    public void PreviewedStageIsPlayedAndItsRetreatCommitsTheResult()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.ToLobby();
            // A stage begun from the quest pages (its AP paid) and left.
            run.Do("click questButton", "run 2", "click QuestSectionCard(Clone)#1", "run 1", "click 3-1", "run 2", "click goButton", "run 5",
                "call StageMode.ComicClicked", "run 6", "load UISystem", "run 10");
            run.Do(OpenOldRoad);
            Assert.Equal("Hero_0", run.Do("call SceneController.GetUnit 0,1").Trim());
            run.Do("click Grid_0_1", "run 0.1");
            Assert.Contains("MoveCell [FXPreviewGrid]", run.Do("show t1_2_2"));
            run.Do("click t1_2_2", "run 3");
            Assert.Equal("Hero_0", run.Do("call SceneController.GetUnit 2,2").Trim());
            run.Do("call StagePreviewMode.Exit", "click okButton", "run 5");
            Assert.Equal(1, run.Calls("CommitBattleResult"));
            Assert.Equal("null", run.Holds("users.0.stageCache"));
            string shown = run.Do("show");
            Assert.Contains("InitPrefab [InitPrefab]", shown);
            Assert.DoesNotContain("SceneController", shown);
        }
    }

    [Fact]
    public void PreviewCellTapsTargetOnlyWhatTheActionAllowsAndABossBesideTheCell()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.ToLobby();
            run.Do(OpenOldRoad);
            run.Do("click Grid_0_1", "run 0.1");
            // A move onto the Knight is dropped; a cell not lit takes no tap.
            run.Do("click t1_0_2", "click t1_4_4", "run 3");
            Assert.Equal("Hero_0", run.Do("call SceneController.GetUnit 0,1").Trim());
            Assert.Equal("Knight_1", run.Do("call SceneController.GetUnit 0,2").Trim());
            run.Do("click t1_2_2", "run 3", "click Skill_9", "run 0.1");
            // The dropped tap on the Knight's cell, now in Weaken's range, stays dropped.
            Assert.DoesNotContain("Action_OK", run.Do("show panelInfo/actionList"));
            // Weaken on an empty cell with no giant beside it: no target.
            run.Do("click t1_1_2", "run 0.1");
            Assert.DoesNotContain("Action_OK", run.Do("show panelInfo/actionList"));
            // 2,1 is beside Gianthor's body: the tap aims at the body's cell next to it.
            run.Do("click t1_2_1", "run 0.1");
            Assert.Contains("Action_OK", run.Do("show panelInfo/actionList"));
            Assert.Equal("(3,2)", run.Do("call SceneController.gameState.CurrentTargetGrid.pos.ToString").Trim());
        }
    }

    [Fact]
    public void UnitPreviewBrowsesTheModelsAndShowsTheChosenWeaponOnTheUnit()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.Do("load UnitPreview", "run 0.5");
            // The start model 2000 is followed by the Knight.
            string list = run.Do("call ChangeUnitPanel.ChangeUnit 1", "call PreviewMode.showWeapon", "show WeaponPanel/grid");
            Assert.Contains("Iron Sword", list);
            Assert.Contains("Claymore", list);
            Assert.DoesNotContain("Long Bow", list);
            run.Do("click Claymore");
            Assert.Contains("MainHand [WeaponSlot]\n      Claymore", run.Do("show SceneRoot"));
            // The skill list opens with the unit's own skills and closes the weapon list.
            run.Do("call SkillPreviewPanel.OpenSkillList");
            Assert.Contains("Skill_7 [UILabel \"Holy Ground\"]", run.Do("show SkillPanel"));
            Assert.Contains("no active object", run.Do("show WeaponPanel"));
            string names = "";
            for (int i = 0; i < 5; i++) names += run.Do("call ChangeUnitPanel.ChangeUnit 1", "show unitLabel");
            foreach (string unit in new[] { "\"0\"", "\"1\"", "\"2000\"", "Archer", "Mage" }) Assert.Contains(unit, names);
        }
    }

    static string[] OpenEvent(string file)
    {
        return new[] { "load EventEditor", "run 0.1", "set EventEditor.InputSearch 1_", "click " + file, "run 0.1" };
    }

    [Fact]
    public void EventEditorListsOpensEditsAddsRemovesAndSavesDialogLines()
    {
        using (Run run = new Run(ownAssets: true))
        {
            // With no file open, add, remove and save do nothing.
            Assert.Equal("", run.Do("load EventEditor", "run 0.1", "call EventEditor.add", "call EventEditor.remove", "call EventEditor.save"));
            run.Do("set EventEditor.InputSearch 1_");
            string files = run.Do("show skillPanel");
            Assert.Contains("1_1b [UILabel \"1_1b\"", files);
            Assert.Contains("1_2a [UILabel \"1_2a\"", files);
            run.Do("click 1_1b", "run 0.1", "click Dialog_1");
            Assert.Contains("faceid [UIInput \"2001\"]", run.Do("show EventEditor/faceid"));
            run.Do("set EventMode2.MessageInput Stay behind me.", "set EventEditor.faceid 2002", "set EventEditor.musicList battle", "call EventEditor.editMessage");
            run.Do("call EventEditor.add", "click Dialog_3", "set EventMode2.MessageInput A new line.", "call EventEditor.editMessage");
            run.Do("click Dialog_0", "call EventEditor.remove");
            // The script, its list and the preview keep the same lines.
            Assert.Equal(3, Regex.Matches(run.Do("show dialogPanel"), "DialogCard").Count);
            Assert.Equal(3, Regex.Matches(run.Do("call EventEditor.dialogArr.ToArray"), "\"faceID\"").Count);
            Assert.Equal(3, Regex.Matches(run.Do("call EventMode2.EventQueue.ToArray"), "\"faceID\"").Count);
            run.Do("call EventEditor.save", "click 1_2a", "click 1_1b", "run 0.1");
            string lines = run.Do("show dialogPanel");
            Assert.Contains("Dialog_0 [DialogCard]\n      skillName [UILabel \"Knight\"]", lines);
            Assert.Contains("Dialog_2 [DialogCard]\n      skillName [UILabel \"NEW\"]", lines);
            Assert.Contains("MessageInput [UIInput \"Stay behind me.\"]", run.Do("show EventMode2(Clone)"));
            string saved = run.Do("call EventEditor.getDialogStr");
            Assert.Contains("\"faceID\":2002,\n\"music\":\"battle\"", saved);
            Assert.Contains("\"message\":\"A new line.\"\n}", saved);
            Assert.Contains("\"Hero\"", BuildFile("Bundles/Resources/Event/1_1b.txt"));
        }
    }

    [Fact]
    public void EventEditorKeepsEachLinesValuesWhenLinesAreRemovedOrMovedAndTheNameListsInStep()
    {
        using (Run run = new Run(ownAssets: true))
        {
            run.Do(OpenEvent("1_1b"));
            const string hero = "{\n\"name\":\"Hero\",\n\"message\":\"The road to the village is quiet tonight.\",\n\"faceID\":1000,\n\"music\":\"town\",\n\"background\":\"village_night\"\n}";
            const string shake = "{\n\"command\":\"shake\",\n\"param\":\"1\",\n\"sound\":\"Block\"\n}";
            const string knight = "{\n\"name\":\"Knight\",\n\"message\":\"Too quiet. Stay close.\",\n\"faceID\":2001\n}";
            // The command line moved up is the one shown: the save keeps it and the Hero's line.
            run.Do("click Dialog_2", "call EventEditor.up", "call EventEditor.save");
            Assert.Equal("[\n" + hero + ",\n" + shake + ",\n" + knight + "\n]\n", run.Do("call EventEditor.getDialogStr"));
            // With the Hero's line removed, the command line is shown and marked: the save keeps it.
            run.Do("click Dialog_0", "call EventEditor.remove", "call EventEditor.save");
            Assert.Equal("[\n" + shake + ",\n" + knight + "\n]\n", run.Do("call EventEditor.getDialogStr"));
            // A name added and removed leaves the popup's items and their data the same length.
            run.Do("set EventEditor.newName Guard", "call EventEditor.addNewName", "set EventEditor.nameList Guard", "call EventEditor.removeNewName");
            Assert.Equal("[\"null\",\"Knight\"]\n[null,null]\n", run.Do("call EventEditor.nameList.items.ToArray", "call EventEditor.nameList.itemData.ToArray"));
            // A line added is marked: up moves it, and its edited message, name and face are saved; remove takes it.
            run.Do("call EventEditor.add", "call EventEditor.up", "set EventMode2.MessageInput Halt.", "set EventEditor.nameList Knight", "set EventEditor.faceid 2003", "call EventEditor.editMessage", "call EventEditor.save");
            Assert.Equal("[\n" + shake + ",\n{\n\"name\":\"Knight\",\n\"message\":\"Halt.\",\n\"faceID\":2003\n},\n" + knight + "\n]\n", run.Do("call EventEditor.getDialogStr"));
            run.Do("call EventEditor.remove", "call EventEditor.save");
            Assert.Equal("[\n" + shake + ",\n" + knight + "\n]\n", run.Do("call EventEditor.getDialogStr"));
        }
    }
}
