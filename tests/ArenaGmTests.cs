using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The guild arena (Grail Quest, whose invite the player accepts, fight Round Table; Silent Oaks
/// fight Iron Wolves, whose castle has fallen) and the developers' console's weapon commands.
/// </summary>
public class ArenaGmTests
{
    /// <summary>From the title into the arena, the player having joined the guild of that invite (1: Grail Quest, 2: Silent Oaks).</summary>
    static Run InArena(int invite)
    {
        Run run = new Run();
        run.ToLobby();
        run.Do("run 30", "click knightsGuildButton", "run 1", "click inviteListButton", "run 1",
            "click knightInvitePrefab(Clone)" + invite + "/applyButton", "run 2");
        run.ClickThrough();
        run.Do("call InitPrefab.GoGVGScene", "run 2");
        return run;
    }

    /// <summary>The attack, its match, the Stage scene up to the player's first turn.</summary>
    static readonly string[] ToFight = { "call GVGbasicPage.OnClickAttack", "run 4", "run 5", "call StageMode.ComicClicked", "run 6" };

    static readonly string[] Win = { "call Unit.Death Goblin_3", "call Unit.Death \"Goblin Shaman_4\"", "call SceneController.CheckWinLoseCondition", "run 3" };

    static string Label(string shown, string name)
    {
        return Regex.Match(shown, name + " \\[UILabel \"([^\"]*)\"\\]").Groups[1].Value;
    }

    [Fact]
    public void ArenaShowsTheGuildsAndChatAndAnAttackIsFoughtInTheStageThenItsResultShown()
    {
        using (Run run = InArena(1))
        {
            string shown = run.Do("show basicPanel");
            Assert.Equal("Grail Quest", Label(shown, "ourNameLabel"));
            Assert.Equal("80/100", Label(shown, "ourDefenceLabel"));
            Assert.Equal("Round Table", Label(shown, "enemyNameLabel"));
            Assert.Equal("20", Label(shown, "enemyScoreLabel"));
            Assert.Equal("Enemies: 3", Label(shown, "enemyNumLabel"));
            // The arena's hour, from the server's first arena call (its clock runs on the game's time).
            Assert.Matches("^(01:00:00|00:59:5[89])$", Label(shown, "leftTimeLabel"));
            // Only the player's guild's chat; the log of both guilds, each line marked by its side.
            Assert.Equal("Percival: To the walls!\\nPercival: Their gate is weak.", Label(shown, "chatLabel"));
            Assert.Equal("[Enemy] Lancelot stormed Grail Quest: castle -20\\n[Ours] Grail Quest held against Lancelot", Label(shown, "infoLabel"));
            Assert.Equal("Marching on the enemy castle...", Label(run.Do("call GVGbasicPage.OnClickAttack", "run 1", "show messageLabel"), "messageLabel"));
            run.Do("run 3", "run 5", "call StageMode.ComicClicked", "run 6");
            Assert.Equal("Player turn", Label(run.Do("show panelInfo"), "TurnBanner"));
            Assert.Equal("0", run.Holds("users.0.stageCache.cost"));
            run.Do(Win);
            Assert.Equal("Stage clear", Label(run.Do("show UIBattleResultScene"), "TitleLabel"));
            shown = run.Do("call StageClearPanel.OnClickOK", "run 4", "show basicPanel");
            // Three units standing: 10 each off the enemy's castle and onto the guild's score.
            Assert.Equal("Victory over Round Table! Castle -30", Label(shown, "resultLabel"));
            Assert.Equal("70/100", Label(shown, "enemyDefenceLabel"));
            Assert.Equal("30", Label(shown, "ourScoreLabel"));
            Assert.EndsWith("[Ours] Arthur stormed Round Table: castle -30", Label(shown, "infoLabel"));
            Assert.Equal(1, run.Calls("GvGEnter"));
            Assert.Equal(1, run.Calls("GvGBattleEnd"));
            Assert.Equal("70", run.Holds("guildArena.guilds.1.curDeffence"));
        }
    }

    [Fact]
    public void OnePollLoopRunsAtATimeEvery3Point1Seconds()
    {
        using (Run run = InArena(1))
        {
            int before = run.Calls("GvGState");
            run.Do("run 31");
            Assert.Equal(10, run.Calls("GvGState") - before);
            run.Do("call KightsGuildArenaMode.StartAskServer", "call KightsGuildArenaMode.StartAskServer");
            before = run.Calls("GvGState");
            run.Do("run 31");
            Assert.InRange(run.Calls("GvGState") - before, 10, 11);
        }
    }

    [Fact]
    public void AnAttackWithNoMatchLapsesWhenItsWaitRunsOut()
    {
        using (Run run = InArena(2))
        {
            run.Do("call GVGbasicPage.OnClickAttack", "run 12");
            int asked = run.Calls("GvGMatch");
            Assert.InRange(asked, 3, 5);
            string shown = run.Do("run 10", "show");
            Assert.Equal(asked, run.Calls("GvGMatch"));
            Assert.Contains("GuildArena [KightsGuildArenaMode]", shown);
            Assert.DoesNotContain("StageMode", shown);
            Assert.Equal("0/100", Label(shown, "enemyDefenceLabel"));
            Assert.Equal("No enemy met the attack: it is over.", Label(shown, "messageLabel"));
        }
    }

    [Fact]
    public void AfterAFightTheTeamRestsAndAnotherAttackIsRefusedUntilTheRestIsOver()
    {
        using (Run run = InArena(1))
        {
            run.Do(ToFight);
            run.Do(Win);
            string shown = run.Do("call StageClearPanel.OnClickOK", "run 4", "show basicPanel");
            Assert.StartsWith("Team resting: ", Label(shown, "coolDownLabel"));
            Assert.Equal("Your team is resting.", Label(run.Do("call GVGbasicPage.OnClickAttack", "run 1", "show messageLabel"), "messageLabel"));
            Assert.Equal(2, run.Calls("GvGAttack"));
            Assert.Equal(1, run.Calls("GvGMatch"));
            Assert.Equal("", Label(run.Do("run 60", "show coolDownLabel"), "coolDownLabel"));
            // The rest over, the attack goes out and its match leads to the next fight.
            Assert.Contains("StageMode [StageMode]", run.Do("call GVGbasicPage.OnClickAttack", "run 4", "show"));
            Assert.Equal(2, run.Calls("GvGMatch"));
        }
    }

    [Fact]
    public void RetreatingFromAnArenaFightCountsAsRepelledAndReturnsToTheArena()
    {
        using (Run run = InArena(1))
        {
            run.Do(ToFight);
            string shown = run.Do("call StageMode.OpenMenu", "run 1", "call StageMode.Exit", "click okButton", "run 10", "show basicPanel");
            Assert.Equal("Repelled by Round Table.", Label(shown, "resultLabel"));
            Assert.Equal("100/100", Label(shown, "enemyDefenceLabel"));
            Assert.EndsWith("[Enemy] Round Table held against Arthur", Label(shown, "infoLabel"));
            Assert.Equal(1, run.Calls("GvGBattleEnd"));
            Assert.Equal("null", run.Holds("users.0.stageCache"));
        }
    }

    [Fact]
    public void APlayerWhoseGuildIsNotInTheArenaIsSentBackAndAnEndedArenaStopsThePolling()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string shown = run.Do("call InitPrefab.GoGVGScene", "run 3", "show");
            Assert.DoesNotContain("GuildArena", shown);
            Assert.Contains("HomePage [HomePage]", shown);
            Assert.Equal(0, run.Calls("GvGState"));
        }
        using (Run run = InArena(1))
        {
            run.Do("run 3600");
            Assert.Equal("00:00:00", Label(run.Do("show leftTimeLabel"), "leftTimeLabel"));
            Assert.Equal(1, run.Calls("GvGEnd"));
            Assert.Equal("true", run.Holds("guildArena.over"));
            int polled = run.Calls("GvGState");
            run.Do("run 10");
            Assert.Equal(polled, run.Calls("GvGState"));
        }
    }

    /// <summary>Types the line into the lobby's console and submits it: what the console and the commands printed.</summary>
    static string Gm(Run run, string line)
    {
        int from = run.Log.Length;
        run.Do("set GmConsole.input \"" + line + "\"", "call GmConsole.OnSubmit", "run 1");
        return run.Log.Substring(from);
    }

    [Fact]
    public void ConsoleListsTheWeaponsAndEquipmentsAndGivesAWeaponExperience()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            string printed = Gm(run, "weapons");
            Assert.Contains("Weapons = \\n0. {\"uuid\":\"W001\",\"id\":101,\"lv\":5,\"exp\":20,", printed);
            Assert.Contains("\\n5. {\"uuid\":\"W006\"", printed);
            Assert.Contains("WeaponSlot = 20", printed);
            Assert.Contains("Equipments = \\n2001 equipments = \\n0. {\"uuid\":\"W010\"", Gm(run, "equipments"));
            Assert.Contains("Equipments = 2001 equipments = \\n0. {\"uuid\":\"W010\"", Gm(run, "equipments 2001"));
            // The bag's weapons the unit may hold: its weapon types' (the iron swords and the mace).
            Assert.Contains("[Log] \\nW001\\nW002\\nW004\n", Gm(run, "unitcanequip 2001"));
            // 100 experience on the level 5 sword (20 held): 50 to level 6, 60 to level 7, 10 left.
            printed = Gm(run, "weaponexp -1 0 100");
            Assert.Contains("weaponexp = {\"uuid\":\"W001\",\"id\":101,\"lv\":7,\"exp\":10,", printed);
            Assert.Contains("Weapons = \\n0. {\"uuid\":\"W001\",\"id\":101,\"lv\":7,\"exp\":10,", printed);
            Assert.Equal("7", run.Holds("users.0.weapons.0.lv"));
            Assert.Contains("> weaponexp -1 0 100\\nweaponexp = ", run.Do("show GmConsole"));
        }
    }

    [Fact]
    public void RequestCommandsChangeTheWeaponsTheirIndexesName()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            // Unit 2001, bag weapon 0 (W001), slot 1; the bag is then W002, W003, W004, W005, W006.
            Gm(run, "equip 2001 0 1");
            Assert.Contains("\"uuid\":\"W001\"", run.Holds("users.0.equipments.2001.1"));
            Gm(run, "selectweapon 2001 1");
            Assert.Equal("\"W001\"", run.Holds("users.0.units.1.weapon"));
            // Unit 2001's equipment 1 (W001): its first reform, on base attribute 2.
            Gm(run, "reform 2001 1 0 2");
            Assert.Equal("[2]", run.Holds("users.0.equipments.2001.1.reform"));
            // A unit id below 0: the bag's weapon 1 (W003).
            Gm(run, "resetreform -1 1");
            Assert.Equal("[]", run.Holds("users.0.weapons.1.reform"));
            Gm(run, "enchant -1 1 0");
            Gm(run, "revertenchant -1 1 1");
            Assert.Equal(1, run.Calls("RevertEnchant"));
            Assert.Equal("{}", run.Holds("pendingEnchants"));
            Gm(run, "weaponlock 0 1");
            Assert.Equal("true", run.Holds("users.0.weapons.0.locked"));
            // Every index after the command: bag weapons 3 and 4 (W005, W006) in one sale.
            Gm(run, "sellweapon 3 4");
            Assert.Equal(1, run.Calls("SellWeapon"));
            Assert.Equal("null", run.Holds("users.0.weapons.3"));
            // Bag weapon 0 (W002) into slot 1: W001, which held it, goes back to the bag.
            Gm(run, "equip 2001 0 1");
            Assert.Contains("{\"uuid\":\"W001\"", Gm(run, "weapons"));
            Assert.Contains("WeaponSlot = 25", Gm(run, "expandwslot"));
        }
    }

    [Fact]
    public void AMissingOrNonNumericArgumentGivesTheCommandsErrorText()
    {
        using (Run run = new Run())
        {
            run.ToLobby();
            // Checked by the console's command: the text comes back as an error.
            Assert.Contains("[Error] unit id need int!", Gm(run, "equipments x"));
            Assert.Contains("[Error] Unit (2002) don't have any equipment!", Gm(run, "equipments 2002"));
            Assert.Contains("[Error] need unit id", Gm(run, "unitcanequip"));
            Assert.Contains("[Error] unit id need int", Gm(run, "unitcanequip x"));
            Assert.Contains("[Error] need equipment idx, unit id, exp!", Gm(run, "weaponexp -1 0"));
            Assert.Contains("[Error] weapon or equipment index need int", Gm(run, "weaponexp -1 x 5"));
            Assert.Contains("[Error] weapon index error", Gm(run, "weaponexp -1 6 5"));
            Assert.Contains("[Error] equipment index error", Gm(run, "weaponexp 2001 1 5"));
            Assert.Contains("exp need int", Gm(run, "weaponexp -1 0 x"));
            Assert.Contains("Unknown command: weapon", Gm(run, "weapon"));
            // Checked before the request is made: the text is printed and nothing is sent.
            Assert.Contains("need weapon uuid, unit id, equip idx", Gm(run, "equip 2001 0"));
            Assert.Contains("weapon index need int", Gm(run, "equip 2001 x 0"));
            Assert.Contains("unit id need int", Gm(run, "equip x 0 0"));
            Assert.Contains("equip idx need int", Gm(run, "equip 2001 0 x"));
            Assert.Contains("need weapon uuid", Gm(run, "sellweapon"));
            Assert.Contains("weapon index need int", Gm(run, "sellweapon 0 x"));
            Assert.Contains("unit (2002) don't have equipments!", Gm(run, "selectweapon 2002 0"));
            Assert.Contains("equipment index need int", Gm(run, "selectweapon 2001 x"));
            Assert.Contains("reform idx need int", Gm(run, "reform -1 0 x 0"));
            Assert.Contains("base attr idx need int", Gm(run, "reform -1 0 0 x"));
            Assert.Contains("enchat idx need int", Gm(run, "enchant -1 0 x"));
            Assert.Contains("need weapon uuid idx, unit id", Gm(run, "resetreform -1"));
            Assert.Contains("lock valeu is 0(false) or 1(true)", Gm(run, "weaponlock 0 2"));
            Assert.Contains("revert valeu is 0(false) or 1(true)", Gm(run, "revertenchant -1 0 x"));
            foreach (string call in new[] { "GmCommand", "EquipWeapon", "SellWeapon", "SelectWeapon", "ReformWeapon", "EnchantWeapon", "ResetReform", "LockWeapon", "RevertEnchant" })
                Assert.Equal(call == "GmCommand" ? 1 : 0, run.Calls(call));
            Assert.Equal("5", run.Holds("users.0.weapons.0.lv"));
        }
    }
}
