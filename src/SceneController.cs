using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The battle's controller in the Stage scene: the quest being played and, when a saved stage
/// goes on, its save; the map's cells and their lighting, the units on the field, the sides' morale
/// and turns, the win and lose check and the result, the battle's log and commands.
/// </summary>
public class SceneController : MonoBehaviour {
	/// <summary>
	/// What a unit may say something about.
	/// </summary>
	public enum SpeakEvent {
		buff,
		CVAttack,
		beforeAttack,
		afterAttack,
		knockEnemy,
		allyKnockEnemy,
		retreat,
		defeat,
		beenAttacked,
		receiveBuff,
		receiveDebuff,
	}

	/// <summary>
	/// How cells are chosen: heights may be ignored (flying, a skill over walls), units of the other
	/// sides may be passed, props may block.
	/// </summary>
	[System.Flags]
	public enum GridSelectionFlag {
		Ordinary = 0,
		IgnoreGeoLimit = 1,
		IgnoreEnemy = 2,
		IsPropBlockable = 4,
	}

	public delegate void GridCallback(int x, int y);

	/// <summary>
	/// The most a unit climbs or drops in one step, unless it ignores heights.
	/// </summary>
	public const float MaxClimb = 1f;

	private static SceneController instance;

	public QuestObject quest;
	public StageSaveData loadedStageSaveData;

	public GameState gameState;
	public BattlePanel panelInfo;
	public CameraMovement MainCamera;
	public GameObject UnitPanelLayer;
	public GameObject raidCommSwitch;

	/// <summary>
	/// The units standing on the field (props apart); FieldUnits every unit put there.
	/// </summary>
	public List<Unit> Units = new List<Unit>();
	public List<Unit> FieldUnits = new List<Unit>();
	public List<Unit> CurrentTurnDeadUnits = new List<Unit>();
	public List<int> CutSceneHistory = new List<int>();
	public LiveTactics AliveTactics = new LiveTactics();
	public QuestCondition questConditions;

	public bool IsCoOp;
	public bool IsInAutoPlay;
	public bool playback;
	public bool recording;
	public bool skipStory;
	public bool autoUseSkill;
	public bool isKnockEnemy;
	public bool gameIsEnding;
	public bool stageEnded;
	public int numNonEnemyDeath;
	public int SpeakerID_BeforeAtk = -1;
	public int unitPlaceBuffId;

	private List<Unit> props = new List<Unit>();
	private int[] morale = new int[(int)GameState.Turn.Count];
	private List<string> battleLog = new List<string>();
	private List<StageCommand> commands = new List<StageCommand>();
	private StageSettingData stageSetting;
	private Dictionary<string, GameObject> vfxCache = new Dictionary<string, GameObject>();
	private GridCallback gridCallback;
	private GameObject unitRoot;
	private bool othersActing;
	private float startTime;

	public static SceneController GetInstance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// The player may act: the player's turn, the stage not decided, the other sides not acting.
	/// </summary>
	public bool IsPlayerTurn {
		get { return gameState.CurrentTurn == (int)GameState.Turn.Player && !stageEnded && !othersActing; }
	}

	public static float RotationFromDir(int dir) {
		return dir * 45f;
	}

	// ---- the stage -------------------------------------------------------------------------

	/// <summary>
	/// The quest of QuestPassData's stage; going on with a saved stage, its save too.
	/// </summary>
	public void LoadQuestObject(bool shouldContinue, string saveString) {
		quest = QuestObject.GetQuestObject(QuestPassData.StageID, QuestPassData.AreaID);
		loadedStageSaveData = shouldContinue ? JsonMapper.ToObject<StageSaveData>(saveString) : null;
		if (quest == null) {
			Debug.LogError("No quest " + QuestPassData.AreaID + "-" + QuestPassData.StageID);
			return;
		}
		QuestPassData.Width = quest.width;
		QuestPassData.Height = quest.height;
	}

	/// <summary>
	/// The map, the rules of the turn and the conditions; the stage's allies (-1: the player's team
	/// in order, with the player's levels, in a guild dungeon the knight team committed; -2: the
	/// chosen friend's leader at its level, borrowed, none in a guild dungeon) and enemies at their
	/// level of the difficulty.
	/// </summary>
	public void Setup() {
		SetupField();
		bool dungeon = ClientData.instance.guildDungeon.IsInDungeonBattle();
		List<int> team = null;
		if (ClientData.instance.UserData != null && !GlobalStates.tutorial) {
			team = dungeon ? ClientData.instance.UserData.GetKnightGVETeamList(-1) : ClientData.instance.UserData.GetTeamList(-1);
		}
		UserDataObject friend = dungeon ? null : ClientData.instance.allyUserCache;
		int next = 0;
		foreach (QuestObject.UnitSlot slot in quest.allies) {
			int id = slot.id;
			if (id == -2 && friend != null && friend.GetLeader() != null) {
				Unit f = AddUnit(friend.GetLeader().id, slot.x, slot.y, slot.dir, 0);
				f.Lv = friend.GetLeader().GetLv();
				f.ownerUID = friend.UID;
				f.isBorrowed = true;
				continue;
			}
			if (id == -1) {
				while (team != null && next < team.Count && team[next] < 0) {
					next++;
				}
				if (team == null || next >= team.Count) {
					continue;
				}
				id = team[next++];
			}
			if (id < 0) {
				continue;
			}
			Unit u = AddUnit(id, slot.x, slot.y, slot.dir, 0);
			UnitObject owned = slot.id == -1 ? ClientData.instance.GetUnit(id) : null;
			u.Lv = owned != null ? owned.GetLv() : Level(slot);
			u.ownerUID = owned != null ? ClientData.instance.UserData.UID : "AI";
		}
		foreach (QuestObject.UnitSlot slot in quest.enemys) {
			Unit u = AddUnit(slot.id, slot.x, slot.y, slot.dir, (int)GameState.Turn.Enemy);
			u.Lv = Level(slot);
			u.aiType = (AI.AIType)slot.ai;
			u.ownerUID = "AI";
		}
	}

	private static int Level(QuestObject.UnitSlot slot) {
		if (slot.levels == null || slot.levels.Count == 0) {
			return 1;
		}
		return slot.levels[Mathf.Clamp(QuestPassData.difficulty, 0, slot.levels.Count - 1)];
	}

	private void SetupField() {
		MapContainer.GetInstance().Setup(quest);
		unitRoot = new GameObject("Units");
		gameState = new GameState();
		if (quest.MaxTurn > 0) {
			gameState.TurnLimit = quest.MaxTurn;
		}
		gameState.TurnCount = 1;
		questConditions = new QuestCondition(quest);
		for (int i = 0; i < morale.Length; i++) {
			SetMorale(i, 0);
		}
	}

	/// <summary>
	/// Sets the stage up from its save: the turn, and the units standing with their HP.
	/// </summary>
	public void ContinueStage(string saveString) {
		SetupField();
		gameState.TurnCount = loadedStageSaveData.turn;
		foreach (UnitSaveData saved in loadedStageSaveData.Units) {
			Unit u = AddUnit(saved.ID, saved.x, saved.y, 0, saved.Team);
			u.HP = saved.HP;
			u.Lv = saved.Lv;
			u.aiType = (AI.AIType)saved.ai;
			u.ownerUID = saved.owner;
		}
		foreach (UnitSaveData dead in loadedStageSaveData.DeadUnits) {
			if (dead.Team == (int)GameState.Turn.Player) {
				numNonEnemyDeath++;
			}
		}
	}

	/// <summary>
	/// Keeps the stage on this device ("RC_TacticsSave") so it can go on after an interruption.
	/// </summary>
	public void SaveBattleStatus() {
		StageSaveData data = new StageSaveData();
		data.turn = gameState.TurnCount;
		foreach (Unit u in FieldUnits) {
			UnitSaveData saved = new UnitSaveData();
			saved.ID = u.UnitID;
			saved.x = u.gridPos.X;
			saved.y = u.gridPos.Y;
			saved.HP = (int)u.HP;
			saved.Lv = u.Lv;
			saved.Team = u.Team;
			saved.ai = (int)u.aiType;
			saved.owner = u.ownerUID;
			(Units.Contains(u) ? data.Units : data.DeadUnits).Add(saved);
		}
		LocalFileHandler.instance.Save(JsonMapper.ToJson(data), "RC_TacticsSave");
	}

	/// <summary>
	/// The battle begins: the AI's tree and targets are set, the player's turn begins.
	/// </summary>
	public void StageStart() {
		AI.SetupAIs();
		AI.SetupAITargets();
		BeginTurn((int)GameState.Turn.Player);
		gameState.ChangeTurn(-1);
	}

	/// <summary>
	/// The battle's clock starts: the result shows the time from here.
	/// </summary>
	public void StartTimer() {
		startTime = Time.time;
	}

	/// <summary>
	/// The camera goes to the next unit of the player's that hasn't acted, else to the field's middle.
	/// </summary>
	public void LookAtNext() {
		Unit next = Units.Find(u => u.Team == (int)GameState.Turn.Player && !u.IsActived);
		MainCamera.LookAt(next != null ? next.transform.position : new Vector3(quest.width / 2f, 0f, quest.height / 2f));
	}

	public void SelectNextUnit() {
		LookAtNext();
	}

	/// <summary>
	/// The stage's events of that turn (story scenes), each once; skipped for a stage passed before.
	/// </summary>
	public IEnumerator CheckEvent(int turn) {
		if (quest.events == null || skipStory) {
			yield break;
		}
		foreach (QuestObject.EventSlot e in quest.events.FindAll(ev => ev.turn == turn)) {
			EventMode.eventRunning = true;
			LineScript.Show(-1, Caption.Get(e.eventID));
			yield return new WaitForSeconds(2f);
			LineScript.Close();
			quest.events.Remove(e);
		}
		EventMode.eventRunning = false;
	}

	/// <summary>
	/// Ends a story scene that is running.
	/// </summary>
	public IEnumerator ClearEvent() {
		EventMode.eventRunning = false;
		LineScript.Close();
		yield break;
	}

	// ---- turns -----------------------------------------------------------------------------

	/// <summary>
	/// Ends the player's turn, unless the stage is decided: the other sides act in the turn order
	/// (guests, neutrals, enemies), then the next turn begins with the player's side.
	/// </summary>
	public void EndTurn() {
		CheckWinLoseCondition();
		if (!IsPlayerTurn) {
			return;
		}
		othersActing = true;
		StageInputHandler.GetInstance().ChangeState<DisabledState>();
		TurnOffCells();
		Unit.ClearActionButtons();
		StartCoroutine(OtherSidesAct());
	}

	private IEnumerator OtherSidesAct() {
		for (int team = (int)GameState.Turn.Guest; team < (int)GameState.Turn.Count; team++) {
			if (!Units.Exists(u => u.Team == team)) {
				continue;
			}
			BeginTurn(team);
			yield return new WaitForSeconds(1f);
			IEnumerator e = EnemyAI.TeamAct(team);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			if (stageEnded) {
				yield break;
			}
		}
		gameState.TurnCount++;
		UpdateZoneBuffs();
		CheckWinLoseCondition();
		if (!stageEnded) {
			BeginTurn((int)GameState.Turn.Player);
			if (ClientData.instance.UserData != null) {
				SaveBattleStatus();
			}
		}
		othersActing = false;
		if (!stageEnded) {
			StageInputHandler.GetInstance().ChangeState<InitialState>();
			LookAtNext();
		}
	}

	/// <summary>
	/// A side's turn begins: its units may act again from where they stand, their cooldowns go down
	/// one turn and their buffs that give or take HP work (leaving at least 1 HP).
	/// </summary>
	private void BeginTurn(int team) {
		gameState.ChangeTurn(team);
		CurrentTurnDeadUnits.Clear();
		foreach (Unit u in Units.ToArray()) {
			if (u.Team != team) {
				continue;
			}
			u.lastGridPos = u.gridPos;
			u.IsActived = false;
			u.ExcuteCD();
			foreach (EquippedBuff b in u.buffs.ToArray()) {
				if (b.type == Buff.Type.AffectHPOverTime && (int)u.HP > 0) {
					u.HP = Mathf.Clamp((int)u.HP + b.hpEffectValue, 1, (int)u.MaxHP);
					Popup.Show(u, (b.hpEffectValue >= 0 ? "+" : string.Empty) + b.hpEffectValue);
				}
			}
		}
		UpdateBuff();
	}

	/// <summary>
	/// At a turn's change the units' once-a-turn passives (God of War) are ready again.
	/// </summary>
	public void UpdatePassive() {
		foreach (Unit u in Units) {
			if (u.passiveSkills != null) {
				u.ResetGodOfWar();
			}
		}
	}

	/// <summary>
	/// Takes off the buffs whose turns are over.
	/// </summary>
	public void UpdateBuff() {
		foreach (Unit u in Units) {
			foreach (EquippedBuff b in u.buffs.ToArray()) {
				if (b.IsOver(gameState.TurnCount) && !u.placeBuffsEffect.ContainsKey(b.id)) {
					u.RemoveBuff(b.id);
				}
			}
		}
	}

	/// <summary>
	/// Zone buffs last their turns; the last turn takes the whole zone away.
	/// </summary>
	private void UpdateZoneBuffs() {
		List<int> over = new List<int>();
		foreach (Grid g in MapContainer.GetInstance().Grids) {
			foreach (GridBuff b in g.GridBuffs) {
				if (--b.buffTurn <= 0 && !over.Contains(b.unitPlaceId)) {
					over.Add(b.unitPlaceId);
				}
			}
		}
		foreach (int id in over) {
			RemovePlaceBuff(id);
		}
	}

	/// <summary>
	/// Takes the zone of one cast off every cell; the units on them lose its buffs.
	/// </summary>
	public void RemovePlaceBuff(int unitPlaceId) {
		foreach (Grid g in MapContainer.GetInstance().Grids) {
			foreach (GridBuff b in g.GridBuffs.FindAll(gb => gb.unitPlaceId == unitPlaceId)) {
				if (b.obj != null) {
					Destroy(b.obj);
				}
				g.GridBuffs.Remove(b);
			}
		}
		foreach (Unit u in Units) {
			u.CheckPlaceBuff();
		}
	}

	public int GetMorale(int team) {
		return morale[team];
	}

	/// <summary>
	/// A side's morale, 0 to 100; the player's side's is shown on the panel.
	/// </summary>
	public void SetMorale(int team, int value) {
		morale[team] = Mathf.Clamp(value, 0, 100);
		if (team == 0) {
			panelInfo.MoraleCaption.text = morale[team].ToString();
		}
	}

	// ---- win and lose ----------------------------------------------------------------------

	public void CheckWinLoseCondition() {
		if (gameIsEnding || questConditions == null) {
			return;
		}
		int result = questConditions.Check(this);
		if (result != 0) {
			StartCoroutine(EndStage(result > 0));
		}
	}

	/// <summary>
	/// The stage is decided: an arena fight is ended, the result goes to the server (not in the
	/// tutorial), the save on this device is cleared and the result is shown (the Stage's result
	/// scene, or the stage preview's panel).
	/// </summary>
	private IEnumerator EndStage(bool cleared) {
		gameIsEnding = true;
		stageEnded = true;
		StageInputHandler.GetInstance().ChangeState<DisabledState>();
		Unit.ClearActionButtons();
		TurnOffCells();
		yield return new WaitForSeconds(1.5f);
		string reward = string.Empty;
		if (ClientData.instance.UserData != null) {
			while (StageMode.instance != null && StageMode.instance.waitForAPConsume) {
				yield return null;
			}
			if (ClientData.instance.kgArena.IsBattling()) {
				KnightGuildArenaResponseObject kgaro = new KnightGuildArenaResponseObject();
				IEnumerator end = ClientData.instance.kgArena.GvGBattleEnd(kgaro, StageClearPanel.GetAllRemainedHPList(), GetLogStr());
				while (end.MoveNext()) {
					yield return end.Current;
				}
			}
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("UID", ClientData.instance.UserData.UID);
			param.Add("openedCount", QuestPassData.OpenedChest);
			param.Add("result", cleared ? "true" : "false");
			param.Add("turnCount", gameState.TurnCount);
			param.Add("skillLog", JsonMapper.ToJson(ClientData.instance.UserData.skills));
			param.Add("allyUID", QuestPassData.allyUID);
			param.Add("numNonEnemyDeath", numNonEnemyDeath);
			param.Add("hpList", StageClearPanel.GetAllRemainedHPList());
			param.Add("btlog", GetLogStr());
			ServerResponseObject SRO = new ServerResponseObject();
			IEnumerator e = ServerUtil.RESTCall("CommitBattleResult", param, SRO);
			while (e.MoveNext()) {
				yield return e.Current;
			}
			reward = SRO.IsFailed ? Caption.Get("error_WithCode", SRO.Result) : Reward(SRO.Result);
		}
		LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
		QuestObject.ForceLoadQuests(QuestPassData.AreaID);
		// The stage preview (StagePreviewMode) shows its own result panel.
		GameObject result = StageMode.instance != null ? StageMode.instance.BattleResultUI : StagePreviewMode.instance.StageClearPanel.gameObject;
		result.SetActive(true);
		result.GetComponent<StageClearPanel>().Show(cleared, reward, (int)(Time.time - startTime));
	}

	/// <summary>
	/// The server's reward (gold and experience) as shown.
	/// </summary>
	private static string Reward(string result) {
		JsonData r = JsonMapper.ToObject(result);
		return Caption.Get("RewardGold") + " " + r["gold"] + "  " + Caption.Get("RewardExp") + " " + r["exp"];
	}

	/// <summary>
	/// A chest on that cell, not yet taken; taking it empties the cell.
	/// </summary>
	public bool CheckChest(int x, int y) {
		if (quest.chests == null) {
			return false;
		}
		for (int i = 0; i + 1 < quest.chests.Count; i += 2) {
			if (quest.chests[i] == x && quest.chests[i + 1] == y) {
				quest.chests.RemoveRange(i, 2);
				return true;
			}
		}
		return false;
	}

	// ---- cells -----------------------------------------------------------------------------

	public void SetGridCallback(GridCallback callback) {
		gridCallback = callback;
	}

	public void CallGridCallback(int x, int y) {
		if (gridCallback != null) {
			gridCallback(x, y);
		}
	}

	public void TurnOffCells() {
		foreach (Grid g in MapContainer.GetInstance().Grids) {
			g.FXGridState = Grid.FXState.Inactive;
		}
	}

	/// <summary>
	/// The cells in that state, in place of the list's content (a new list for null).
	/// </summary>
	public void GetCellsOfState(ref List<Grid> cells, Grid.FXState state) {
		if (cells == null) {
			cells = new List<Grid>();
		}
		cells.Clear();
		foreach (Grid g in MapContainer.GetInstance().Grids) {
			if (g.FXGridState == state) {
				cells.Add(g);
			}
		}
	}

	/// <summary>
	/// Lights the cells from range.Min to range.Max around center in that state. Move cells are the
	/// cells reached in that many steps by the moving rules of turn's side; other cells those that
	/// far away that can be passed, those higher than center by more than half a unit left out unless
	/// flag ignores heights.
	/// </summary>
	public void LightUpCells(Point center, Point range, GameState.Turn turn, int flag, Grid.FXState state = Grid.FXState.MoveCell) {
		MapContainer mc = MapContainer.GetInstance();
		if (state == Grid.FXState.MoveCell) {
			Dictionary<Point, int> steps = new Dictionary<Point, int>();
			Queue<Point> open = new Queue<Point>();
			steps[center] = 0;
			open.Enqueue(center);
			while (open.Count > 0) {
				Point p = open.Dequeue();
				if (steps[p] >= range.Max) {
					continue;
				}
				foreach (Point d in new Point[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) }) {
					Point n = p + d;
					if (!steps.ContainsKey(n) && mc.IsValidGridPos(n) && mc.GetGrid(n).CanPass && CanStep((int)turn, flag, p, n, false)) {
						steps[n] = steps[p] + 1;
						open.Enqueue(n);
					}
				}
			}
			foreach (KeyValuePair<Point, int> kv in steps) {
				if (kv.Value >= range.Min) {
					mc.GetGrid(kv.Key).FXGridState = state;
				}
			}
			return;
		}
		float height = mc.GetGridHeight(center);
		bool ignoreGeo = (flag & (int)GridSelectionFlag.IgnoreGeoLimit) != 0;
		foreach (Grid g in mc.Grids) {
			int d = g.pos.ManhattanDistance(center);
			if (d >= range.Min && d <= range.Max && g.CanPass && (ignoreGeo || g.Height - height <= 0.51f)) {
				g.FXGridState = state;
			}
		}
	}

	/// <summary>
	/// Lights the cells the skill affects when u aims it at target.
	/// </summary>
	public void LightUpEffectCells(Unit u, Point target, Skill skill) {
		List<Point> cells = AI.GetSkillAOEPosition(skill, u.gridPos, target);
		if (cells == null) {
			return;
		}
		foreach (Point p in cells) {
			Grid g = MapContainer.GetInstance().GetGrid(p);
			if (g != null) {
				g.FXGridState = Grid.FXState.EffectCell;
			}
		}
	}

	/// <summary>
	/// Lights the cells of every unit the usage reaches from user's side (a song's reach).
	/// </summary>
	public void LightUpGlobalCells(int usage, Unit user, Grid.FXState state) {
		foreach (Unit u in Units) {
			bool friendly = u.IsFriendly(user);
			if ((friendly && Skill.UsageAlly(usage)) || (!friendly && Skill.UsageEnemy(usage))) {
				MapContainer.GetInstance().GetGrid(u.gridPos).FXGridState = state;
			}
		}
	}

	/// <summary>
	/// Whether a unit of team's side, moving by flags, may step from a cell onto the next: the cell
	/// can be passed, the height between them is at most MaxClimb (unless heights are ignored), and
	/// no unit of another side (unless passed) or, if props block, no prop stands on it. ignoreUnits
	/// leaves the units and props out.
	/// </summary>
	public bool CanStep(int team, int flags, Point from, Point to, bool ignoreUnits) {
		MapContainer mc = MapContainer.GetInstance();
		Grid a = mc.GetGrid(from);
		Grid b = mc.GetGrid(to);
		if (a == null || b == null || !b.CanPass) {
			return false;
		}
		if ((flags & (int)GridSelectionFlag.IgnoreGeoLimit) == 0 && Mathf.Abs(b.Height - a.Height) > MaxClimb) {
			return false;
		}
		if (ignoreUnits) {
			return true;
		}
		Unit u = GetUnit(to);
		if (u != null && u.GetFaction() != Unit.ConvertToFaction(team) && (flags & (int)GridSelectionFlag.IgnoreEnemy) == 0) {
			return false;
		}
		return (flags & (int)GridSelectionFlag.IsPropBlockable) == 0 || GetProp(to) == null;
	}

	/// <summary>
	/// The first cell from min to max steps around center that a unit can stand on and that nothing
	/// stands on; null if none.
	/// </summary>
	public Grid GetVacantCellAroundPos(Point center, int max, int min) {
		foreach (Grid g in MapContainer.GetInstance().Grids) {
			int d = g.pos.ManhattanDistance(center);
			if (d >= min && d <= max && g.CanPass && GetUnit(g.pos) == null && GetProp(g.pos) == null) {
				return g;
			}
		}
		return null;
	}

	/// <summary>
	/// How many units or props u would stand on at p.
	/// </summary>
	public int WillCollide(Point p, Unit u) {
		int n = Units.FindAll(other => other != u && Covers(other, p)).Count;
		return n + (GetProp(p) != null ? 1 : 0);
	}

	// ---- units -----------------------------------------------------------------------------

	private static bool Covers(Unit u, Point p) {
		if (u.size == 3) {
			return Mathf.Abs(u.gridPos.X - p.X) <= 1 && Mathf.Abs(u.gridPos.Y - p.Y) <= 1;
		}
		return u.gridPos == p;
	}

	/// <summary>
	/// The unit standing on (a size 3 unit: around) that cell, or null.
	/// </summary>
	public Unit GetUnit(Point p) {
		return Units.Find(u => Covers(u, p));
	}

	public Unit GetProp(Point p) {
		return props.Find(u => u.gridPos == p);
	}

	public Unit GetUnitWithID(int unitID) {
		return Units.Find(u => u.UnitID == unitID);
	}

	public Unit GetUnitWithIdx(int initIdx) {
		return FieldUnits.Find(u => u.initIdx == initIdx);
	}

	/// <summary>
	/// The units of the other sides.
	/// </summary>
	public List<Unit> GetUnitsExcluFac(Unit.Faction faction) {
		return Units.FindAll(u => u.GetFaction() != faction && u.gameObject.activeSelf);
	}

	/// <summary>
	/// Puts a unit (its model and its Unit) of that id on a cell, facing dir, on a team's side.
	/// </summary>
	public Unit AddUnit(int unitID, int x, int y, int dir, int team) {
		UnitDataObject data = ClientData.GetUnitData(unitID);
		string model = data != null ? data.GetModelPath() : null;
		GameObject go = Instantiate(GetVFXPrefab(model != null ? model.Replace(".prefab", string.Empty) : "Unit/3003")) as GameObject;
		go.name = (data != null ? data.name : "Unit") + "_" + FieldUnits.Count;
		go.transform.parent = unitRoot.transform;
		go.transform.eulerAngles = new Vector3(0f, RotationFromDir(dir), 0f);
		Unit u = go.AddComponent<Unit>();
		u.UnitID = unitID;
		u.Team = team;
		u.initIdx = FieldUnits.Count;
		FieldUnits.Add(u);
		Units.Add(u);
		SetUnitGridPos(u, new Point(x, y));
		return u;
	}

	public void RemoveUnit(Unit u) {
		Units.Remove(u);
	}

	public void RemoveProp(Unit u) {
		props.Remove(u);
	}

	/// <summary>
	/// Puts the unit on the cell; it moves on from there.
	/// </summary>
	public void SetUnitGridPos(Unit u, Point p) {
		u.SetPosition(p);
		u.lastGridPos = p;
	}

	public void SetUnitPanelVisbility(bool visible) {
		UnitPanelLayer.SetActive(visible);
	}

	/// <summary>
	/// Shows what happened to a unit over it (damage, a heal, a block, a miss) and logs it; false
	/// when the unit is gone.
	/// </summary>
	public bool PopDamageDisplay(Unit u, BattleLogic.BattleInfo info) {
		if (u == null) {
			return false;
		}
		string text;
		switch (info.Result) {
		case BattleLogic.BattleInfo.BattleResult.Heal:
			text = "+" + info.Damage;
			break;
		case BattleLogic.BattleInfo.BattleResult.Block:
		case BattleLogic.BattleInfo.BattleResult.Flee:
			text = Caption.Get("Battle" + info.Result);
			break;
		default:
			text = "-" + info.Damage + (info.IsCriticalHit ? "!" : string.Empty);
			break;
		}
		Popup.Show(u, text);
		Debug.Log("[Battle] " + u.name + " " + info.Result + " " + text + " HP " + (int)u.HP + "/" + (int)u.MaxHP);
		return true;
	}

	/// <summary>
	/// Updates the dungeon boss's HP in a guild dungeon fight: the enemies' HP left.
	/// </summary>
	public void UpdateGvEUI(bool animate) {
		if (ClientData.instance.guildDungeon.IsInDungeonBattle()) {
			int hp = 0;
			Units.FindAll(u => u.GetFaction() == Unit.Faction.Enemy).ForEach(u => hp += (int)u.HP);
			panelInfo.ActionTipCaption.text = hp.ToString();
		}
	}

	// ---- lines -----------------------------------------------------------------------------

	/// <summary>
	/// A unit that can speak: the unit of that id, else one at random (not the one of exceptID)
	/// says a line of the event.
	/// </summary>
	public IEnumerator RandomUnitSpeak(SpeakEvent ev, int unitID, int exceptID = -1) {
		Unit speaker = Units.Find(u => u.UnitID == unitID && u.Speaker != null);
		if (speaker == null) {
			List<Unit> speakers = Units.FindAll(u => u.Speaker != null && u.UnitID != exceptID);
			speaker = speakers.Count > 0 ? speakers[Random.Range(0, speakers.Count)] : null;
		}
		if (speaker != null) {
			IEnumerator e = UnitSpeak(speaker, ev);
			while (e.MoveNext()) {
				yield return e.Current;
			}
		}
	}

	public IEnumerator UnitSpeak(Unit u, SpeakEvent ev) {
		string line = u.Speaker != null ? u.Speaker.GetDialog(ev) : null;
		if (string.IsNullOrEmpty(line)) {
			yield break;
		}
		LineScript.Show(u.UnitID, line);
		yield return new WaitForSeconds(1.5f);
		LineScript.Close();
	}

	public Unit RandomSpeakingUnit() {
		List<Unit> speakers = Units.FindAll(u => u.Speaker != null);
		return speakers.Count > 0 ? speakers[Random.Range(0, speakers.Count)] : null;
	}

	// ---- effects ---------------------------------------------------------------------------

	/// <summary>
	/// An effect's (or a model's) prefab by path, kept once loaded.
	/// </summary>
	public GameObject GetVFXPrefab(string path) {
		GameObject prefab;
		if (!vfxCache.TryGetValue(path, out prefab) || prefab == null) {
			prefab = AssetManager.GetInstance().LoadVFX(path);
			vfxCache[path] = prefab;
		}
		return prefab;
	}

	/// <summary>
	/// Loads the effects every battle uses.
	/// </summary>
	public void CacheVFX() {
		foreach (string path in new string[] { "FX/FX_Grid", "FX/TeamRing", "FX/Dead", "FX/GetItem", "FX/Skill/Song4", "UI/Prefab/UnitPanel" }) {
			GetVFXPrefab(path);
		}
	}

	public void ReleaseVFXCache() {
		vfxCache.Clear();
	}

	// ---- log and commands ------------------------------------------------------------------

	/// <summary>
	/// One line of the battle's log, sent with the result: who (side, unit) did what (kind: 0
	/// damage, 1 heal, 2 skill, 3 buff) with which value, to whom.
	/// </summary>
	public void LogBattle(int side, int unitID, int kind, int value, int extra, int targetID) {
		battleLog.Add(side + "," + unitID + "," + kind + "," + value + "," + extra + "," + targetID);
	}

	public string GetLogStr() {
		return string.Join(";", battleLog.ToArray());
	}

	public void EnqueueCommand(StageCommand command) {
		commands.Add(command);
	}

	/// <summary>
	/// A unit's move is final once it acts: earlier moves of the unit in the turn are dropped.
	/// </summary>
	public void FinalizeMoveCmd() {
		StageCommand last = commands.FindLast(c => c.type == StageCommand.Type.Move);
		if (last != null) {
			commands.RemoveAll(c => c != last && c.type == StageCommand.Type.Move && c.unitIdx == last.unitIdx && c.turn == last.turn);
		}
	}

	// ---- played together, recorded, played again -------------------------------------------

	public void AssignSettingData(StageSettingData setting) {
		stageSetting = setting;
		QuestPassData.AreaID = setting.areaID;
		QuestPassData.StageID = setting.stageID;
		LoadQuestObject(false, null);
	}

	/// <summary>
	/// Sets the stage up as the setting says: the same random numbers, the same units.
	/// </summary>
	public void SetupFromStageSetting() {
		BattleLogic.InitRTable(stageSetting.seed, 2000);
		Setup();
	}

	/// <summary>
	/// Keeps the stage's setting, with the random numbers' seed, so it can be played again.
	/// </summary>
	public void BakeStageSetting() {
		stageSetting = new StageSettingData();
		stageSetting.areaID = QuestPassData.AreaID;
		stageSetting.stageID = QuestPassData.StageID;
		stageSetting.seed = Random.Range(0, int.MaxValue);
		BattleLogic.InitRTable(stageSetting.seed, 2000);
		stageSetting.unitIDs = FieldUnits.ConvertAll(u => u.UnitID);
	}

	/// <summary>
	/// Takes the setting's recorded commands as the battle's.
	/// </summary>
	public void LoadStageCmds() {
		commands = new List<StageCommand>(stageSetting.commands);
	}

	public List<int> GetCoOpUnitIDs() {
		return stageSetting.unitIDs;
	}

	public int GetSkillCountCoOp(Unit u, int skillID) {
		return ClientData.instance.GetSkillNum(skillID);
	}

	public int ComsumeSkillCoOp(Unit u, int skillID) {
		return ClientData.instance.ConsumeSkill(skillID);
	}
}
