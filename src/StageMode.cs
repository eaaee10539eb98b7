/*
 * Runs the battle stage scene. OnEnable registers the instance and starts Enter, which reads
 * combat constants and loads the quest (co-op, resumed from the saved string, or new). Enter then
 * preloads assets behind a progress window, sets up the stage, optionally waits for a tap, starts
 * the stage and, for logged-in users, confirms it with the server through ConsumeAP. Leaving goes
 * from Exit's prompt to BackToBase, whose backToBase coroutine waits on waitForAPConsume until
 * Enter finishes, commits the battle result and loads the next scene. The pause menu and buff
 * panels share one pattern: opening freezes the table, plays a sound and tweens the panel in, and
 * closing unfreezes it and tweens the panel out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using AssetBundles;
using LitJson;

public class StageMode : MonoBehaviour {
    /// <summary>
    /// Set only by the first OnEnable. backToBase shows its message boxes through it, and Enter
    /// reads UIParent through it.
    /// </summary>
    public static StageMode instance = null;
    public GameObject StageUI;
    public GameObject BattleResultUI;
    public Window UpdateWindowObject;
    public GameObject UIMenuObject;
    public GameObject UIMenuChildObject;
    public GameObject UIBuffViewObject;
    public GameObject UIBuffRelationObject;
    public UIThinkingTime TimeBoard;
    public GameObject UIParent;
    public Transition transition;
    public MessageBox MsgBox;
    public StageClearPanel StageClearPanel;
    public AddFriendPanel addFriendPanel;
    public LoadingFreeze loadingFreeze;

    /// <summary>
    /// True when ClientData held a non-empty save string at enable time; Enter then resumes that
    /// save instead of setting up a new stage.
    /// </summary>
    public bool shouldContinue;

    public TipsHintBox Tips;

    public Window AllyArriveWindow;

    /// <summary>
    /// Cleared only at the end of Enter, after ConsumeAP. backToBase waits on it, so a result is
    /// never committed before the stage confirmation has run.
    /// </summary>
    public bool waitForAPConsume = true;

    /// <summary>
    /// canClick opens the window in which ComicClicked counts. Enter sets it only while waiting and
    /// resets both flags afterwards, so taps outside that wait are dropped.
    /// </summary>
    private bool canClick = false;
    private bool clicked = false;
    public UILabel comicClickMsg;
    public void ComicClicked() {
        if(!canClick) {
            return;
        }
        clicked = true;
    }

    private Vector3 uiMenuOpenPos;
    /// <summary>
    /// The menu child starts its open tween and ends its close tween here; the open position is
    /// read from the child in OnEnable.
    /// </summary>
    private Vector3 uiMenuClosePos = new Vector3(-718f, 370f, 0f);
    private UIPanel uiMenuPanel;
    private UIPanel uiMenuChildPanel;
    private UIPanel uiBuffViewPanel;
    private UIPanel uiBuffRelationPanel;
    public GameObject msgObj;

    /// <summary>
    /// Static, so the value stays after this object is gone. ConsumeAP sets it by whether a guild
    /// dungeon battle is in progress.
    /// </summary>
    public static bool IsKnightStage = false;

    void OnEnable() {
        if(instance == null) {
            instance = this;
        }
        GlobalStates.CurrentMode = GlobalStates.Mode.StageMode;

        // OnDisable refreshes saveString from the RC_TacticsSave file, which backToBase empties,
        // so this flag follows the last saved state.
        shouldContinue = ClientData.instance.saveString != string.Empty;
        StartCoroutine(Enter());

        uiMenuPanel = UIMenuObject.GetComponent<UIPanel>();
        if(uiMenuPanel == null) {
            Debug.LogWarning("UIMenuObject doesn't have UIPanel!!");
        }
        uiMenuChildPanel = UIMenuChildObject.GetComponent<UIPanel>();
        if (uiMenuChildPanel == null) {
            Debug.LogWarning("UIMenuChildObject doesn't have UIPnale!!");
        }
        else {
            // Read before any tween moves the child, so it holds the layout's open position that
            // OpenMenu tweens back to.
            uiMenuOpenPos = uiMenuChildPanel.transform.localPosition;
        }
        uiBuffViewPanel = UIBuffViewObject.GetComponent<UIPanel>();
        if (uiBuffViewPanel == null) {
            Debug.LogWarning("UIBuffViewObject doesn't have UIPanel!!");
        }
        uiBuffRelationPanel = UIBuffRelationObject.GetComponent<UIPanel>();
        if (uiBuffRelationPanel == null) {
            Debug.LogWarning("uiBuffRelationObject doesn't have UIPanel!!");
        }
    }

    void Awake() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        GlobalInputHandler.GetInstance();

        // Loads the result scene on top of this one. Start then looks for its UIBattleResultScene
        // root, hides it and keeps it as BattleResultUI.
        Application.LoadLevelAdditive("BattleResult");

        // Set here and cleared only by Enter, so backToBase blocks until the stage has been
        // confirmed.
        waitForAPConsume = true;

        comicClickMsg.gameObject.SetActive(false);
    }

	// Use this for initialization
	void Start () {
        TimeBoard.Close();
        GameObject battleResult = GameObject.Find("UIBattleResultScene");
        if(battleResult != null) {
            battleResult.SetActive(false);
            BattleResultUI = battleResult;
        }
        UpdateWindowObject.gameObject.SetActive(false);
    
	}

    public void OnPSkillButton() {
        if(BattlePanel.CurrentUnit == null) {
            return;
        }
        PassiveSkill p = BattlePanel.CurrentUnit.passiveSkills;
        if(p == null ) {
            return;
        }
        // Nothing happens without a current unit that has a passive skill.
        StageInputHandler.GetInstance().ExButtonClickFlag();
        string id = p.id.ToString();
        string detail = PassiveSkill.GetDetailedDesc(p.id);
        if(!string.IsNullOrEmpty(detail)) {
            // ASCII commas become full-width commas and the text is wrapped in full-width
            // parentheses; with no detail the label is blanked.
            detail = detail.Replace(",", "，");
            detail = "（" + detail + "）";
        }
        else {
            detail = string.Empty;
        }
        // Captions are keyed by skill id, so id 12 reads P_Skill_12 and P_Skill_Info_12.
        Tips.NameLabel.text = Caption.Get("P_Skill_" + id);
        Tips.InfoLabel.text = Caption.Get("P_Skill_Info_" + id);
        Tips.DetailLabel.text = detail;
        Tips.gameObject.SetActive(true);
        // Alpha is set to 1 so the box shows even if its panel had been faded to zero.
        Tips.GetComponent<UIPanel>().alpha = 1f;
    }
    void Update() {
        // Escape toggles the pause menu by whether its root object is active.
        if(Input.GetKeyUp(KeyCode.Escape)) {
            if(UIMenuObject.activeSelf) {
                CloseMenu();
            }
            else {
                OpenMenu();
            }
        }
    }

    void OnDisable() {
        // Keeps ClientData's save string in step with the local save file, which decides
        // shouldContinue on the next OnEnable.
        ClientData.instance.saveString = LocalFileHandler.instance.Load("RC_TacticsSave");
    }
        
    void OnDestroy() {
        // Restores the sleep setting that Awake turned off.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public void BackToBase(GameObject go) {
        SceneController sc = SceneController.GetInstance();
        if (sc.quest != null && sc.quest.events != null) {
            // Reinforcement-arrival events are removed first. The menu is then closed, a defeat
            // line is started, and backToBase runs while TrashMan's object is destroyed at once
            // without waiting for either coroutine.
            sc.quest.events.RemoveAll(e => { return e.eventID.Equals("reinforcementHasArrived"); });
        }
        CloseMenu();
        StartCoroutine(sc.RandomUnitSpeak(SceneController.SpeakEvent.defeat, -1, -1));
        StartCoroutine(backToBase());
        Destroy(TrashMan.instance.gameObject);
    }

    public void DoNotExit(GameObject go) {

    }

    public void Exit() {
        // The table is frozen while the retreat prompt shows. Yes leads to BackToBase, and No
        // calls DoNotExit, which does nothing.
        TableCreator.Freeze(true);
        MsgBox.Show(Caption.Get("RetreatTitle"), Caption.Get("RetreatMsg"), new MessageBox.Callback(BackToBase), new MessageBox.Callback(DoNotExit));
    }

    public void OpenMenu() {
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        // Each open starts from the same state: a transparent panel and a zero-scale child at the
        // close position. Over 0.5 s the panel fades in linearly while the child grows to full
        // size and moves to uiMenuOpenPos.
        uiMenuPanel.alpha = 0f;
        uiMenuChildPanel.transform.localScale = new Vector3(0f, 0f, 0f);
        uiMenuChildPanel.transform.localPosition = uiMenuClosePos;
        UIMenuObject.SetActive(true);
        HOTween.To(uiMenuPanel, 0.5f,
            new TweenParms()
            .Ease(EaseType.Linear)
            .Prop("alpha", 1f)
            );
        HOTween.To(uiMenuChildPanel.transform, 0.5f, 
            new TweenParms()
            .Ease(EaseType.EaseOutQuint)
            .Prop("localScale", new Vector3(1f,1f,1f))
            .Prop("localPosition", uiMenuOpenPos)
            );
                    
    }

    public void CloseMenu() {
        TableCreator.Freeze(false);
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        TweenParms closeMenu1 = new TweenParms(), closeMenu2;
        closeMenu2 = new TweenParms()
                                        .Ease(EaseType.EaseOutQuint)
                                        .Prop("localScale", new Vector3(0f, 0f, 0f))
                                        .Prop("localPosition", uiMenuClosePos);
        // Both close tweens last 0.25 s. When they complete, the menu root is hidden and alpha and
        // scale go back to 1, leaving the child at the close position for the next open.
        closeMenu1.Ease(EaseType.Linear)
                                .Prop("alpha", 0f)
                                .OnComplete(() => { 
                                    UIMenuObject.SetActive(false);
                                    uiMenuPanel.alpha = 1f;
                                });
        closeMenu2.OnComplete(() => {
            uiMenuChildPanel.transform.localScale = new Vector3(1f, 1f, 1f);
            uiMenuChildPanel.transform.localPosition = uiMenuClosePos;
        });
        HOTween.To(uiMenuPanel, 0.25f, closeMenu1);
        HOTween.To(uiMenuChildPanel.transform, 0.25f, closeMenu2);
    }

    public void OpenBuffRelation() {
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        uiBuffRelationPanel.gameObject.SetActive(true);

        // Fades the relation panel in over 0.3 s from the alpha it has, which CloseBuffRelation
        // leaves at 0.
        TweenParms p = new TweenParms();
        p.Prop("alpha", 1f);
        p.Ease(EaseType.EaseInOutExpo);

        HOTween.To(uiBuffRelationPanel, 0.3f, p );
    }

    public void CloseBuffRelation() {
        TableCreator.Freeze(false);
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        TweenParms p = new TweenParms();
        p.Prop("alpha", 0f);
        p.Ease(EaseType.EaseInOutExpo);
        // The panel is deactivated only after the fade-out, so it keeps alpha 0 for the next open.
        p.OnComplete(() => 
        {
            uiBuffRelationPanel.gameObject.SetActive(false);
        });

        HOTween.To(uiBuffRelationPanel, 0.3f, p);
    }

    public void OpenUnitBuffView() {
        // The shared fade-in runs first, then the panel is told which view to show.
        OpenBuffView();
        UIBuffViewObject.GetComponent<BuffViewPanel>().OpenUnitBuffView();
    }

    public void OpenTotalBuffView() {
        OpenBuffView();
        UIBuffViewObject.GetComponent<BuffViewPanel>().OpenTotalBuffView();
    }

    void GoBaseScene() {
        Application.LoadLevel("UISystem");
    }

    void OpenBuffView() {
        TableCreator.Freeze(true);
        SystemSFX.GetInstance().Play("SFX/System/tip");
        // Alpha is reset to 0 before activation, so the 0.2 s fade always starts transparent;
        // CloseBuffView restores it to 1 after hiding.
        uiBuffViewPanel.alpha = 0f;
        UIBuffViewObject.SetActive(true);
        HOTween.To(uiBuffViewPanel, 0.2f,
            new TweenParms()
            .Ease(EaseType.Linear)
            .Prop("alpha", 1f)
            );
    }

    public void CloseBuffView() {
        TableCreator.Freeze(false);
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        TweenParms closeBuffView = new TweenParms();
        closeBuffView = new TweenParms()
                                        .Ease(EaseType.Linear)
                                        .Prop("alpha", 0f)
                                        .OnComplete(() => {
                                            UIBuffViewObject.SetActive(false);
                                            uiBuffViewPanel.alpha = 1f;

                                        });
        HOTween.To(uiBuffViewPanel, 0.25f, closeBuffView);
    }

    /// <summary>
    /// Coroutine started by BackToBase. The tutorial leaves early for the Op scene. Otherwise an
    /// arena battle end is reported with retries, the battle result is committed for logged-in
    /// users and the next scene is loaded.
    /// </summary>
    private IEnumerator backToBase() {

        SceneController sc = SceneController.GetInstance();

        // In the tutorial, pending events run to completion, the screen fades, and after 1 s
        // quests are reloaded, cached effects are released and the Op scene is loaded.
        if(GlobalStates.tutorial){
            var e = sc.ClearEvent();
            while(e.MoveNext()){
                yield return e.Current;
            }
            transition.FadeOut(false);
            yield return new WaitForSeconds(1.0f);
            QuestObject.ForceLoadQuests(QuestPassData.AreaID);
            sc.ReleaseVFXCache();
            InitPrefab.Close();
            Application.LoadLevel("Op");
            yield break;
        }

        IEnumerator eBattleEnd = null;
        KnightGuildDungeonResponseObject kgdro = null;
        KnightGuildArenaResponseObject kgaro = null;

        // HP and log are taken once before the loop, so each arena retry reports the same state.
        List<StageClearPanel.RemainedHP> hpList = global::StageClearPanel.GetAllRemainedHPList();
        string battleLog = sc.GetLogStr();

        bool retry = true;
        bool inArena = false;
        bool waitUI;
        // Loops while a retry is requested, either by the response or by the first button of the
        // error box. inArena is set only after a successful arena report and later sends the
        // player to GuildArena.
        while (retry == true) {
            retry = false;
            
            if (ClientData.instance.guildDungeon.IsInDungeonBattle()) {
            }
            else if (ClientData.instance.kgArena.IsBattling()) {
                kgaro = new KnightGuildArenaResponseObject();
                eBattleEnd = ClientData.instance.kgArena.GvGBattleEnd(kgaro, hpList, battleLog);
                // The first step runs at once; the rest runs after a 2 s wait in the block below.
                eBattleEnd.MoveNext();
            }
            if (eBattleEnd != null) {
                yield return new WaitForSeconds(2);
                while (eBattleEnd.MoveNext()) {
                    yield return eBattleEnd.Current;
                }
                if ((kgdro != null && kgdro.ErrorCode != 0) || (kgaro != null && !kgaro.Success)) {
                    if ((kgdro != null && kgdro.ErrorCode == 101) || (kgaro != null && kgaro.Retry)) {
                        retry = true;
                        yield return null;
                    }
                    waitUI = true;
                    string message = (kgdro != null ? kgdro.ToMessage : kgaro.ToMessage);
                    instance.MsgBox.Show(Caption.Get("Error"), message,
                        delegate(GameObject go) {
                            retry = true;
                            waitUI = false;
                        },
                        delegate(GameObject go2) {
                            retry = false;
                            waitUI = false;
                        });
                    // Waits until either button sets waitUI to false. The first button asks for
                    // another attempt and the second gives up.
                    while(waitUI) {
                        yield return null;
                    }
                }
                else if (kgaro != null) {
                    inArena = true;
                }
            }
        }

        transition.FadeOut(false);
        QuestObject.ForceLoadQuests(QuestPassData.AreaID);
        // Without UserData nothing is committed; the else branch only waits 2 s and returns to the
        // base scene.
        if (ClientData.instance.UserData != null) {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("UID", ClientData.instance.UserData.UID);
            param.Add("openedCount", 0);
            // A retreat is reported with result false and zero turn and opened counts, alongside
            // current HP, skills, ally, non-enemy deaths and the battle log. A dungeon UID is
            // added only inside a guild dungeon battle.
            param.Add("result", "false");
            param.Add("turnCount", 0);
            param.Add("skillLog", JsonMapper.ToJson(ClientData.instance.UserData.skills));
            param.Add("allyUID", QuestPassData.allyUID);
            param.Add("numNonEnemyDeath", sc.numNonEnemyDeath);
            param.Add("hpList", global::StageClearPanel.GetAllRemainedHPList());
            param.Add("btlog", sc.GetLogStr());
            Debug.Log("IsInDungeonBattle = " + ClientData.instance.guildDungeon.IsInDungeonBattle());
            if (ClientData.instance.guildDungeon.IsInDungeonBattle()) {
                string guid = ClientData.instance.guildDungeon.GetBattlingDungeonUID();
                param.Add("dungeonUID", guid);
            }

            // Holds the commit until Enter has finished ConsumeAP.
            while(waitForAPConsume) {
                yield return null;
            }

            ServerResponseObject SRO = new ServerResponseObject();

            IEnumerator e = ServerUtil.RESTCall("CommitBattleResult", param, SRO);
            while (e.MoveNext()) {
                yield return e.Current;
            }

            // Either way the local save is emptied and 2 s pass. A failure shows the error code,
            // and its button clears any dungeon battle state, releases effects and loads scene 0.
            // Success goes to GuildArena after an arena battle, otherwise it clears dungeon state
            // and goes to UISystem.
            if(SRO.IsFailed) {
                LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
                yield return new WaitForSeconds(2.0f);
                instance.MsgBox.Show(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), 
                      delegate(GameObject go) {
                          if(ClientData.instance.guildDungeon.IsInDungeonBattle()) {
                              ClientData.instance.guildDungeon.ClearBattleState();
                          }
                          SceneController.GetInstance().ReleaseVFXCache();
                          InitPrefab.Close();
                          Application.LoadLevel(0);
                      }, false);
            }
            else {
                LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
                yield return new WaitForSeconds(2.0f);
                SceneController.GetInstance().ReleaseVFXCache();
                if (inArena) {
                    Application.LoadLevel("GuildArena");
                }
                else {
                    if(ClientData.instance.guildDungeon.IsInDungeonBattle()) {
                        ClientData.instance.guildDungeon.ClearBattleState();
                    }
                    GoBaseScene();
                }
                yield return null;
            }
        }
        else {
            yield return new WaitForSeconds(2.0f);
            SceneController.GetInstance().ReleaseVFXCache();
            GoBaseScene();
            yield return null;
        }
    }

    private IEnumerator Enter() {
        if(ClientData.instance.StaticRuleConfig != null) {
            // Each rule value is parsed into a BattleLogic static. float.TryParse writes 0 to the
            // field when its text does not parse.
            float.TryParse(ClientData.instance.StaticRuleConfig["C_matk"], out BattleLogic.C_matk);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_matkBonus"], out BattleLogic.C_matkBonus);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_mdefBounus"], out BattleLogic.C_mdefBounus);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_mdef"], out BattleLogic.C_mdef);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_Mblock"], out BattleLogic.C_Mblock);

            float.TryParse(ClientData.instance.StaticRuleConfig["C_healBounus"], out BattleLogic.C_healBounus);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_heal"], out BattleLogic.C_heal);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_recover"], out BattleLogic.C_recover);
            float.TryParse(ClientData.instance.StaticRuleConfig["C_recDefBonus"], out BattleLogic.C_recDefBonus);

            float.TryParse(ClientData.instance.StaticRuleConfig["C_MaxDefRate"], out BattleLogic.C_MaxDefRate);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_gate_1"], out BattleLogic.reduceDmg_gate_1);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_gate_2"], out BattleLogic.reduceDmg_gate_2);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_gate_3"], out BattleLogic.reduceDmg_gate_3);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_gate_4"], out BattleLogic.reduceDmg_gate_4);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_rate_1"], out BattleLogic.reduceDmg_rate_1);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_rate_2"], out BattleLogic.reduceDmg_rate_2);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_rate_3"], out BattleLogic.reduceDmg_rate_3);
            float.TryParse(ClientData.instance.StaticRuleConfig["reduceDmg_rate_4"], out BattleLogic.reduceDmg_rate_4);
            float.TryParse(ClientData.instance.StaticRuleConfig["recoverRate"], out BattleLogic.recoverRate);
            float.TryParse(ClientData.instance.StaticRuleConfig["healRate"], out BattleLogic.healRate);
        }

        transition.gameObject.SetActive(true);
        UISprite p = transition.Mask;
        // The transition mask starts fully opaque and is faded out of the way near the end of
        // Enter.
        p.alpha = 1.0f;

        yield return new WaitForSeconds(0.1f);
        SceneController sc = SceneController.GetInstance();

        EnemyAI.unitIsActing = false;

        sc.IsCoOp = QuestPassData.IsCoOp;

        // Co-op takes its setup from QuestPassData.multiData. Solo loads the quest from the save
        // string when continuing and fresh otherwise.
        if (sc.IsCoOp) {
            sc.AssignSettingData(QuestPassData.multiData);
            sc.raidCommSwitch.SetActive(true);
        }
        else {
            if (shouldContinue) {
                sc.LoadQuestObject( shouldContinue, ClientData.instance.saveString);
            }
            else {
                sc.LoadQuestObject( shouldContinue, null);
            }
            sc.raidCommSwitch.SetActive(false);
        }

        Resources.UnloadUnusedAssets();
        bool passed = false;
        // A stage already passed in solo play has its quest events cleared, and below it skips the
        // story and the opening menu.
        if (ClientData.instance.UserData != null && !sc.IsCoOp) {
            passed = ClientData.instance.UserData.QuestPassed(QuestPassData.AreaID, QuestPassData.StageID, -1);
        }
        if (passed && sc.quest != null && sc.quest.events != null) {
            sc.quest.events.Clear();
        }

        if (sc.IsCoOp) {
            List<int> unitIDs = sc.GetCoOpUnitIDs();
            // Co-op also preloads every co-op unit. Both modes start preloading through
            // CoroutineHub, so the loads run while the loop below polls them.
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnits(unitIDs));
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
        }
        else {
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
        }

        if (comicClickMsg != null) {
            comicClickMsg.gameObject.SetActive(false);
        }
        UpdateWindowObject.Title(Caption.Get("pre_download_data"));
        UpdateWindowObject.Open(true);
        UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), 0f);
        // The bar shows 80% of download progress plus padding that grows by 0.03 every 0.1 s until
        // it reaches 0.4 or more. The loop ends only when loading is done and padding exceeds
        // 0.31, which takes at least 11 ticks (0.33), about 1.1 s. For example, real progress 0.5
        // with padding 0.3 shows (0.5 + 0.3) * 0.8 = 0.64.
        float fakeProgress = 0.0f;
        while(true) {
            yield return new WaitForSeconds(0.1f);
            if(fakeProgress < 0.4f) {
                fakeProgress += 0.03f;
            }
            float comp = AssetManager.GetInstance().GetDLProgress() + fakeProgress;
            UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), comp * 0.8f);
            if(AssetManager.GetInstance().DoneLoading() && fakeProgress > 0.31f) {
                UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), 0.81f);
                AssetManager.GetInstance().LoadTextureAtlas("extAtlas0/SkillIcon0");
                break;
            }
        }
        TimeBoard.Close();
        if (sc.IsCoOp) {
            sc.SetupFromStageSetting();
        }
        else {
            // Playback rebuilds from stored stage settings and commands. A live solo game seeds
            // the random table from the clock, so 345 ms and 12 s give 345 * 10 + 12 = 3462, then
            // resumes the save or sets up a new stage.
            if (sc.playback) {
                sc.SetupFromStageSetting();
                sc.LoadStageCmds();
            }
            else {
                System.DateTime t = System.DateTime.Now;
                BattleLogic.InitRTable((t.Millisecond * 10) + t.Second, 2000);
                if (shouldContinue) {
                    sc.ContinueStage(ClientData.instance.saveString);
                }
                else {
                    sc.Setup();
                }
            }
        }
        // Fixed progress steps follow loading: 0.81 once assets are in, 0.91 after setup, and 1
        // after LookAtNext and one frame.
        UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), 0.91f);
        sc.LookAtNext();
        yield return null;
        UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), 1f);
        yield return new WaitForSeconds(0.3f);

        // Only live solo games of logged-in users save their starting status; recording sessions
        // also bake the stage settings.
        if (!sc.playback && !sc.IsCoOp && ClientData.instance.UserData != null)
            sc.SaveBattleStatus();

        if (sc.recording) {
            sc.BakeStageSetting();
        }

        sc.CacheVFX();

        // Unless the ComicNoClick flag is positive, the tap message replaces msgObj and Enter
        // waits for ComicClicked, then resets both flags.
        if (ClientFlag.Get("ComicNoClick") <= 0) {
            if(comicClickMsg != null) {
                comicClickMsg.gameObject.SetActive(true);
                msgObj.SetActive(false);
            }
            canClick = true;
            while (!clicked) {
                yield return null;
            }
            canClick = false;
            clicked = false;
        }

        UpdateWindowObject.Close();

        transition.FadeIn(false, 2.0f);
        // The camera aims at the map centre at height 1, so a 10 by 8 quest gives (5, 1, 4).
        Vector3 center = new Vector3(sc.quest.width / 2f, 1f, sc.quest.height / 2f);
        sc.MainCamera.LookAt(center, false);

        // CheckEvent(0) runs to completion before the menu and the input state start.
        IEnumerator e = sc.CheckEvent(0);
        while (e.MoveNext()) {
            yield return e.Current;
        }

        // For a stage not yet passed, the menu opens and closes itself after 4 s unless it was
        // closed earlier; Enter waits until it is hidden.
        if(!passed) {
            OpenMenu();
            StartCoroutine(MiscUtilities.DelayedLambda0Arg(4f, () => {
                if (UIMenuObject.activeSelf) {
                    CloseMenu();
                }
            }));
            while (UIMenuObject.activeSelf) {
                yield return null;
            }
        }

        sc.skipStory = passed;

        // Playback disables input; otherwise input starts in its initial state.
        if(sc.playback) {
            StageInputHandler.GetInstance().ChangeState<DisabledState>();
        }
        else {
            StageInputHandler.GetInstance().ChangeState<InitialState>();
        }
        
        Popup.Init(sc.MainCamera.GetComponent<Camera>(), instance.UIParent.GetComponent<Camera>(), 2);
        sc.StageStart();

        // ConsumeAP runs inline. waitForAPConsume is then cleared for every user, so backToBase no
        // longer waits.
        if (ClientData.instance.UserData != null) {
            IEnumerator etor = this.ConsumeAP();
            while (etor.MoveNext()) {
                yield return etor.Current;
            }
        }
        waitForAPConsume = false;

        sc.StartTimer();
        yield return null;
    }

    /// <summary>
    /// Confirms the stage through ConfirmCreateStage and, inside a guild dungeon battle, updates
    /// the player's end time. Either failure shows an error box whose button leaves the stage.
    /// </summary>
    private IEnumerator ConsumeAP() {
        ServerResponseObject SRO = new ServerResponseObject();

        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator e = ServerUtil.RESTCall("ConfirmCreateStage", param, SRO);
        while (e.MoveNext()) {
            yield return e.Current;
        }
        
        string err = string.Empty;
        if (SRO.IsFailed) {
            // Results that start with "error" are caption keys; other results are shown as sent.
            if (SRO.Result.StartsWith("error")) {
                err = Caption.Get(SRO.Result);
            }
            else {
                err = SRO.Result;
            }
            MsgBox.Show(Caption.Get("Error"), err, 
                delegate(GameObject go1) {
                    GoBaseScene();
                }, false);
        }
        else {
            Debug.LogWarning("AP consumed!");
        }

        if (ClientData.instance.guildDungeon.IsInDungeonBattle()) {
            IsKnightStage = true;
            KnightGuildDungeonResponseObject kgro = new KnightGuildDungeonResponseObject();
            IEnumerator kes = ClientData.instance.guildDungeon.UpdatePlayerEndTime(kgro);
            while (kes.MoveNext()) {
                yield return kes.Current;
            }
            // Keeps waiting until the response reports IsDone, even after the update coroutine has
            // run out; ErrorCode 0 counts as success.
            while(kgro.IsDone == false) {
                yield return null;
            }
            if(kgro.ErrorCode == 0) {
            }
            else {
                MsgBox.Show(Caption.Get("Error"), kgro.ToMessage,
                    delegate(GameObject go1) {
                        Application.LoadLevel("UISystem");
                    }, false);
            }
        }
        else {
            IsKnightStage = false;
        }
        yield break;
    }
}
