/*
 * Runs a stage preview and editor: on enable it loads a quest through ScenePreviewController,
 * waits for asset downloads and sets up the stage. It then copies the quest's heights, elements,
 * units, decorations and replacement tiles into grid arrays indexed [x, z]. Keyboard input in
 * Update edits those arrays together with the matching scene objects under "TileRoot" and
 * "SelectTileRoot"; modeIndex chooses map keys, decoration keys or the settings panel. output
 * serializes the arrays with LitJson, reformats the map arrays row by row and splices the text
 * into the area's quest file in place of the current stage. Edit keys depend on Enter having built
 * the arrays and select cubes first.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;             // 引用Holoville命名空間

/// <summary>
/// MonoBehaviour for the preview scene; the static instance is set by the first copy to be enabled
/// and is not replaced by later ones.
/// </summary>
public class StagePreviewMode : MonoBehaviour 
{
	
	public GameObject StageUI;
	public GameObject BattleResultUI;
	/// <summary>
	/// Shows pre-download progress during Enter; Start hides it until then.
	/// </summary>
	public Window UpdateWindowObject;
	public GameObject UIMenuObject;  // Pause Menu
	public GameObject UIBuffViewObject;  // 觀看Buff 的UI
	public GameObject UIBuffRelationObject;
	public UIThinkingTime TimeBoard;
	public GameObject UIParent;
	public Transition transition;
	public MessageBox MsgBox;
	public StageClearPanel StageClearPanel;
	public AddFriendPanel addFriendPanel;  // 加好友面板
	public LoadingFreeze loadingFreeze;
	/// <summary>
	/// Set in OnEnable from whether a saved battle string exists; Enter uses it to choose between
	/// resuming from the save and a fresh setup.
	/// </summary>
	public bool shouldContinue = false;  //是否接續之前
    public TipsHintBox Tips;
    public Window AllyArriveWindow;
	public static StagePreviewMode instance;
	
	private UIPanel uiMenuPanel;
	private UIPanel uiBuffViewPanel;
	private UIPanel uiBuffRelationPanel;
	
	public GameObject selectTilePrefab;
	/// <summary>
	/// -1 in both coordinates means no cell is selected yet; seleclMove then selects (0,0) before
	/// any real move.
	/// </summary>
	private int targetX = -1;
	private int targetZ = -1;
	/// <summary>
	/// Per-cell height level, kept within 0..3 by mapHeightAdd; 0 means the cell has no tile
	/// object.
	/// </summary>
	private int[,] maps;
	private QuestData questData;
	private int width = 0;
	private int height = 0;
	/// <summary>
	/// One flat clickable cube per cell, created in createSelectTile; its colour and y rotation
	/// mirror the cell's element id and block flag.
	/// </summary>
	private GameObject[,] selectCubes;
	/// <summary>
	/// Index into modeList: 0 enables the map keys in Update, 1 the decoration keys, and 2 only
	/// shows the settings panel.
	/// </summary>
	private int modeIndex = 0;
	private List<string> modeList = new List<string>(){"map","decor","setting"};
    public UIInput InputAreaId;
    public UIInput InputStageId;
	private bool isenabledAllObj = true;
	/// <summary>
	/// Prefab file names read in createSelectTile and cycled through by getNextObject.
	/// </summary>
	private List<string> objectList;
	public UILabel modeLabel;
	/// <summary>
	/// Text input that supplies asset ids for adding units, decorations and replacement tiles;
	/// selectDecor and editUnit also write back into it.
	/// </summary>
	public UIInput assertLabel;
	
	
	/// <summary>
	/// Editor grids, all sized [width, height] in Enter and rebuilt together in expand; each cell
	/// holds at most one unit, one decoration list, one replacement tile and one element.
	/// </summary>
	public Unit[,] units;
	public element[,] elements;
	public GridDecors[,] grids;
	public RePlaceTile[,] replace_tiles;
	
	public bool isSkillOpen = false;
	public GameObject SkillUI;
	public GameObject mapModelist;
	public GameObject decorModelist;
	public GameObject settingModelist;
	public UIPanel msgPanel;
	public GameObject msgBtn;
	
	
	/// <summary>
	/// ret is the single handler ButtonClick forwards to; showMsg and inputNewOption overwrite it,
	/// so only the most recent dialog's handler runs.
	/// </summary>
	private Callback ret;
	private Callback yes;
	private Callback no;
	
	private ScenePreviewController sc;
	public GameObject NewPanelPrefab;
	
	/// <summary>
	/// Asset path segment for tiles and objects; Enter overwrites it with the loaded quest's theme
	/// and output writes it back.
	/// </summary>
	private string theme = "VillageNight";
	
	void OnEnable() {
		
		if( instance == null )
			instance = this;
		// We start out in StageMode
		GlobalStates.CurrentMode = GlobalStates.Mode.StageMode;
		
		// A non-empty saved string means a previous battle can be resumed.
		shouldContinue = (ClientData.instance.saveString != string.Empty);
		
		// Enter runs only up to its first wait here, so the panel lookups and input defaults below
		// are done before the stage is loaded.
		StartCoroutine(Enter());
		
		uiMenuPanel = UIMenuObject.GetComponent<UIPanel>();
		if( uiMenuPanel == null )
			Debug.LogWarning("UIMenuObject doesn't have UIPanel!!");
		
		uiBuffViewPanel = UIBuffViewObject.GetComponent<UIPanel>();
		if( uiBuffViewPanel == null )
			Debug.LogWarning("UIBuffViewObject doesn't have UIPanel!!");
		
		uiBuffRelationPanel = UIBuffRelationObject.GetComponent<UIPanel>();
		if( uiBuffRelationPanel == null )
			Debug.LogWarning("uiBuffRelationObject doesn't have UIPanel!!");
        
        // AreaID -1 means no area was chosen yet, so both inputs default to "1".
        if (QuestPassData.AreaID == -1)
        {
            InputAreaId.value = "1";
            InputStageId.value = "1";
        }
        else
        {
            InputAreaId.value = QuestPassData.AreaID.ToString();
            InputStageId.value = QuestPassData.StageID.ToString();
        }
	}
	
	void Awake()
	{
		// Sleep Toggle
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		GlobalInputHandler.GetInstance();
		// Loads the battle result scene additively; Start hides its root object
		// "UIBattleResultScene" if it finds it and keeps it in BattleResultUI.
		Application.LoadLevelAdditive("BattleResult");

	}

	void Start () 
	{
	
		TimeBoard.Close();
		
		GameObject go = GameObject.Find("UIBattleResultScene");
		if( go != null )
		{
			go.SetActive(false);
			BattleResultUI = go;
		}
		
		
		UpdateWindowObject.gameObject.SetActive(false);
	}
    public void OnPSkillButton()
    {
    	
    }
	
	void Update()
	{
		// Mode switch and visibility toggle are checked first; because of the else, O is ignored
		// on a frame where LeftShift is pressed.
		if( Input.GetKeyDown(KeyCode.LeftShift) )
		{
			changMode();
		}
		else if( Input.GetKeyDown(KeyCode.O) )
		{
			enabledAllObj();
		}
		
		
		// In each mode the chain is an else-if, so only the first matching key acts per frame; the
		// edit calls use targetX and targetZ as the selected cell.
		if( modeIndex == 0 )
		{
			if( Input.GetKeyDown(KeyCode.UpArrow) ) seleclMove(0,1);
			else if( Input.GetKeyDown(KeyCode.DownArrow) )  seleclMove(0,-1);
			else if( Input.GetKeyDown(KeyCode.RightArrow) )  seleclMove(1,0);
			else if( Input.GetKeyDown(KeyCode.LeftArrow) )  seleclMove(-1,0);
			else if( Input.GetKeyDown(KeyCode.U) ) mapHeightAdd(1);
			else if( Input.GetKeyDown(KeyCode.D) )  mapHeightAdd(-1);
			else if( Input.GetKeyDown(KeyCode.P) )  addRep(assertLabel.value,targetX,targetZ);
			else if( Input.GetKeyDown(KeyCode.N) )  removeRep(targetX,targetZ);
			else if( Input.GetKeyDown(KeyCode.C) )  setElement(targetX,targetZ,0,true);
			else if( Input.GetKeyDown(KeyCode.V) )  setElement(targetX,targetZ,1,true);
			else if( Input.GetKeyDown(KeyCode.X) )  setElement(targetX,targetZ,99,true);
			else if( Input.GetKeyDown(KeyCode.M) )  addUnit("u","2000",targetX,targetZ); 
			else if( Input.GetKeyDown(KeyCode.E) )  addUnit("e","4101",targetX,targetZ); 
			else if( Input.GetKeyDown(KeyCode.S) )  addUnit("s","4000",targetX,targetZ); 
			else if( Input.GetKeyDown(KeyCode.R) )  unitRotation(); 
			else if( Input.GetKeyDown(KeyCode.Return) )  editUnit(assertLabel.value,targetX,targetZ); 
			else if( Input.GetKeyDown(KeyCode.Q) )  delUnit(targetX,targetZ); 
			else if( Input.GetKeyDown(KeyCode.G) )  expand(1,targetX,targetZ); 
            else if (Input.GetKeyDown(KeyCode.W)) expand(0, targetX, targetZ);
		}
		else if( modeIndex == 1 )
		{
			// Decoration mode: S cycles the visible decoration at the cell, Space shows them all
			// again, and C/B clear or set the block flag.
			if( Input.GetKeyDown(KeyCode.UpArrow) ) seleclMove(0,1);
			else if( Input.GetKeyDown(KeyCode.DownArrow) )  seleclMove(0,-1);
			else if( Input.GetKeyDown(KeyCode.RightArrow) )  seleclMove(1,0);
			else if( Input.GetKeyDown(KeyCode.LeftArrow) )  seleclMove(-1,0);
			else if( Input.GetKeyDown(KeyCode.S) )  selectDecor(1);
			else if( Input.GetKeyDown(KeyCode.Space) )  recover();
			else if( Input.GetKeyDown(KeyCode.R) )  decorRotation();
			else if( Input.GetKeyDown(KeyCode.Q) )  delDecor(targetX,targetZ);
			else if( Input.GetKeyDown(KeyCode.Return) )  changDecorId();
			else if( Input.GetKeyDown(KeyCode.KeypadPlus) )  addDecor(assertLabel.value,targetX,targetZ);
			else if( Input.GetKeyDown(KeyCode.C) )  setBlock(0);
			else if( Input.GetKeyDown(KeyCode.B) )  setBlock(1);
		}
	}
	
	void OnDisable()
	{
		// Reloads the saved battle string from the local file so the next OnEnable can tell
		// whether there is something to resume.
		ClientData.instance.saveString = LocalFileHandler.instance.Load( "RC_TacticsSave" );
	}
	

	void OnDestroy()
	{
		// Sleep return
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
	
	
	/// <summary>
	/// Yes-handler of the retreat dialog: plays a defeat line, starts the return coroutine on this
	/// component, then destroys the TrashMan object.
	/// </summary>
	public void BackToBase(GameObject go)
	{
		ScenePreviewController scenePreviewController = ScenePreviewController.GetInstance();
		
		CloseMenu();
		
		StartCoroutine( scenePreviewController.RandomUnitSpeak( ScenePreviewController.SpeakEvent.defeat, -1, -1) );
	
	
		StartCoroutine( backToBase() );
		
		Destroy(TrashMan.instance.gameObject);
	}

	public void DoNotExit(GameObject go)
	{
	}

	public void Exit()
	{
		// Freezes the table before showing the retreat confirmation; BackToBase or DoNotExit is
		// called with the pressed button.
		TableCreator.Freeze(true);
		MsgBox.Show( Caption.Get("RetreatTitle"), Caption.Get("RetreatMsg"), new MessageBox.Callback(BackToBase), new MessageBox.Callback(DoNotExit) );
	}


	public void OpenMenu()
	{
	}
	
	public void CloseMenu()
	{
	}
	
	public void OpenBuffRelation()
	{
	}
	
	public void CloseBuffRelation()
	{
	}

	public void OpenUnitBuffView()
	{
	}
	
	public void OpenTotalBuffView()
	{
	}

	void OpenBuffView(){
	}
	
	public void CloseBuffView(){
	}
	
	/// <summary>
	/// Leaves the battle as a loss. The tutorial path clears events and loads "Op"; with user data
	/// the loss is committed to the server first; without user data it simply returns to
	/// "UISystem".
	/// </summary>
	IEnumerator backToBase()
	{
		if( GlobalStates.tutorial == true )
		{
			IEnumerator clearEvent = SceneController.GetInstance().ClearEvent();
			// Drives the nested enumerator by hand and yields each of its values, so this
			// coroutine waits exactly as long as ClearEvent does.
			while( clearEvent.MoveNext() )
				yield return clearEvent.Current;
			yield return new WaitForSeconds(1.0f); 

			QuestObject.ForceLoadQuests(QuestPassData.AreaID);

			SceneController.GetInstance().ReleaseVFXCache();
			Application.LoadLevel("Op");

			yield break;
		}
		QuestObject.ForceLoadQuests(QuestPassData.AreaID);
		// The result is sent as a loss with zero turns and zero opened count, together with the
		// current skill list as JSON.
		if( ClientData.instance.UserData != null )
		{
			Dictionary<string,object> param = new Dictionary<string, object>();
			param.Add("UID", ClientData.instance.UserData.UID);
			param.Add("openedCount", 0);   
			param.Add("result", "false");
			param.Add("turnCount", 0);
			
			param.Add("skillLog", JsonMapper.ToJson(ClientData.instance.UserData.skills) );
			
			param.Add("allyUID", QuestPassData.allyUID);
			param.Add("numNonEnemyDeath", SceneController.GetInstance().numNonEnemyDeath );
			// dungeonUID is added only while a guild dungeon battle is active.
			if( ClientData.instance.guildDungeon.IsInDungeonBattle() )
			{
				string guid = ClientData.instance.guildDungeon.GetBattlingDungeonUID();
				param.Add("dungeonUID", guid );
			}
			
			ServerResponseObject SRO = new ServerResponseObject();
			
			IEnumerator restCall = ServerUtil.RESTCall( "CommitBattleResult", param , SRO );
			while( restCall.MoveNext() )
				yield return restCall.Current;
			
			// Both outcomes clear the local save first; on failure an error box with the server
			// result code waits for a click, then the dungeon state is cleared and scene 0 is
			// loaded.
			if( SRO.IsFailed )
			{
				// Clear locally saved battle data so the failed battle can't be resumed
				LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
				
				yield return new WaitForSeconds(2.0f);
				
				instance.MsgBox.Show( Caption.Get("Error"), Caption.Get("error_WithCode", new string[]{ SRO.Result }), new MessageBox.Callback( 
					
					delegate(GameObject go)
					{
						if( ClientData.instance.guildDungeon.IsInDungeonBattle() )
							ClientData.instance.guildDungeon.ClearBattleState();
						
						SceneController.GetInstance().ReleaseVFXCache();
						Application.LoadLevel(0);
					}
				), false );
			}
			else
			{
				// Clear locally saved battle data since battle result already committed
				LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
				
				yield return new WaitForSeconds(2.0f);
				
				SceneController.GetInstance().ReleaseVFXCache();
				Application.LoadLevel("UISystem");
				
				// The dungeon state is cleared after the scene load is requested, still inside
				// this coroutine.
				if( ClientData.instance.guildDungeon.IsInDungeonBattle() )
					ClientData.instance.guildDungeon.ClearBattleState();
				
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(2.0f);
			
			SceneController.GetInstance().ReleaseVFXCache();
			Application.LoadLevel("UISystem");
			
			if( ClientData.instance.guildDungeon.IsInDungeonBattle() )
				ClientData.instance.guildDungeon.ClearBattleState();
			
			yield return null;
		}
	}
    
	
	/// <summary>
	/// Loads and starts the stage, then fills the editor grids from sc.quest; the rest of the
	/// editor depends on the arrays created at the end.
	/// </summary>
	IEnumerator Enter()
	{
        yield return new WaitForSeconds(0.1f);
		
		sc = ScenePreviewController.GetInstance();
        sc.IsCoOp = QuestPassData.IsCoOp;
		// Co-op stages take their settings from QuestPassData.multiData; other stages load the
		// quest object, from the save string when resuming, else with null.
		if( sc.IsCoOp )
		{
			sc.AssignSettingData( QuestPassData.multiData );
			sc.raidCommSwitch.SetActive(true);
		}
		else
		{
			// 讀之前任務資訊
			if( shouldContinue == true )
			{
		
				sc.LoadQuestObject(shouldContinue, ClientData.instance.saveString);
			}
			else  // Tutorial and arena battles reach here, and simple PVE battles
			{
                sc.LoadQuestObject(shouldContinue, null);
			}
			sc.raidCommSwitch.SetActive(false);
		}
        
        Resources.UnloadUnusedAssets();
		
		// Co-op battles also preload their unit ids; both paths preload the stage mode assets
		// through CoroutineHub, not through this component.
		if( sc.IsCoOp )
		{
			List<int> unitIDs = sc.GetCoOpUnitIDs();
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnits(unitIDs));
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
		}
		else
		{
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadStageMode());
		}
		
		
		// Need to download anything new in the background, and wait on dialog
		UpdateWindowObject.Title( Caption.Get("pre_download_data") );
		UpdateWindowObject.Open(false);
		
		// Here we're waiting for the downloads
		while( true )
		{
			yield return new WaitForSeconds(0.1f);
			UpdateWindowObject.Message( AssetManager.GetInstance().GetPreDownloadNumString(),
				AssetManager.GetInstance().GetDLProgress());
			
			if( AssetManager.GetInstance().DoneLoading() )
				break;
		}
		
		UpdateWindowObject.Close();
		
		
		TimeBoard.Close();
		
		yield return new WaitForSeconds(0.5f);
		
        // Setup order: co-op uses the stage setting, playback uses it and then loads the recorded
        // commands, a resume continues from the save, and anything else runs a fresh Setup.
        if (sc.IsCoOp)
        {
            sc.SetupFromStageSetting();
        }
		else if( sc.playback )
		{
            sc.SetupFromStageSetting();
            sc.LoadStageCmds();
		}
        else if (shouldContinue)
            sc.ContinueStage(ClientData.instance.saveString);
        else
            sc.Setup();

        sc.LookAtNext();

        yield return null;
        
        // Only fresh or resumed single-player battles seed the RNG. Example: at second 12 and
        // millisecond 345 the seed is 345 * 10 + 12 = 3462; seeds range from 0 to 10049, and the
        // table size is 2000.
        if( !sc.playback && !sc.IsCoOp )
        {
        	// Initialize the RNG table for battle logic to use
        	DateTime dt = DateTime.Now;
        	BattleLogic.InitRTable( dt.Millisecond * 10 + dt.Second, 2000 );
        	
        	// Saving battle status should only be done while not in a coop battle
        	if( ClientData.instance.UserData != null )
        		sc.SaveBattleStatus();
        }
        if( sc.recording == true )
        {
			sc.BakeStageSetting();
        }
		// Caching in the vfx for this level
		sc.CacheVFX();
		
		// 這裡就是檢查有沒有勝利或敗戰事件
		IEnumerator checkEvent = sc.CheckEvent();
		while( checkEvent.MoveNext() )
			yield return checkEvent.Current;
		
		// On a fresh, non-co-op stage the player has not passed, the menu is opened and closed
		// after 4 seconds if it is still active; the loop waits for as long as UIMenuObject stays
		// active.
		if( ClientData.instance.UserData != null && sc.IsCoOp == false && shouldContinue == false )
		{
			if (!ClientData.instance.UserData.QuestPassed(QuestPassData.AreaID, QuestPassData.StageID, -1))
			{
				OpenMenu();
				
				StartCoroutine(MiscUtilities.DelayedLambda0Arg(4.0f, () =>
					{
						if (UIMenuObject.activeSelf)
							CloseMenu();
					}));
				while (UIMenuObject.activeSelf)
					yield return null;
			}
		}
		
		// From here on, the quest is copied into the editor grids indexed [x, z].
		width = sc.quest.width;
		height = sc.quest.height;
		theme = sc.quest.theme;
		units = new Unit[width,height];
		grids = new GridDecors[width,height];
		replace_tiles = new RePlaceTile[width,height];
		elements = new element[width,height];
		
		// Each unit lands on its own cell, so a later entry on the same cell replaces an earlier
		// one; allies are written after enemies. An ally with id -1 becomes type "u" and any other
		// ally type "s".
		for(int i=0;i<sc.quest.enemys.Count;i++){
			Debug.Log(sc.quest.enemys[i].levels);
			units[sc.quest.enemys[i].x,sc.quest.enemys[i].y] = new Unit("e",sc.quest.enemys[i]);
		}
		for(int i=0;i<sc.quest.allies.Count;i++){
			units[sc.quest.allies[i].x,sc.quest.allies[i].y] = new Unit(sc.quest.allies[i].id == -1 ? "u" : "s",sc.quest.allies[i]);
		}
		
		// When map_decors is null the whole block is skipped, including the select cubes and
		// StageStart.
		if( sc.quest.map_decors != null )
		{
			for(int i=0;i<sc.quest.map_decors.Count;i++){
				var md = sc.quest.map_decors[i];
				// A cell may hold several decorations, so its GridDecors list is created on first
				// use.
				if( grids[md.x,md.y] == null ){
					grids[md.x,md.y] = new GridDecors();
				}
				GridDecors g = grids[md.x,md.y];
				g.map_decors.Add(new Decors(md.id,md.x,md.y,md.dir,md.block));
			}
			
			for(int i=0;i<sc.quest.replace_tiles.Count;i++){
				var rt = sc.quest.replace_tiles[i];
				replace_tiles[rt.x,rt.y] = new RePlaceTile(rt.id,rt.x,rt.y,rt.dir);
			}
			
			// map_element is flat and x-major: entry i sits at x = i / height, y = i % height,
			// which dx and dy track by counting. For height 5, i = 7 gives (1, 2). Ids other than
			// 0, 1 and 99 become a decoration with dir 6 and block 0, and the cell's element is
			// reset to 0.
			int dx = 0;
			int dy = 0;
			for(int i=0;i<sc.quest.map_element.Count;i++){
				int elementId = sc.quest.map_element[i];
				if( elementId == 0 || elementId == 1 || elementId == 99 ){
					elements[dx,dy] = new element(elementId);
				}
				else{
					elements[dx,dy] = new element(0);
					int x = i / height;
					int y = i % height;
					if( grids[x,y] == null ){
						grids[x,y] = new GridDecors();
					}
					GridDecors g = grids[x,y];
					g.map_decors.Add(new Decors(elementId,x,y,6,0));
				}
				dy++;
				if( dy >= height ){
					dy = 0;
					dx++;
				}
			}
			
			// The flat height list uses the same x-major order as map_element.
			maps = new int[width,height];
			for(int i=0;i<sc.quest.map.Count;i++){
				int x = i / height;
				int y = i % height;
				maps[x,y] = sc.quest.map[i];
			}
			
			createSelectTile();
			sc.StageStart();
		}
		yield return null;
	}
	

	
	/// <summary>
	/// Adds (type 1) or removes (type 0) a whole column or row at the edge holding the selected
	/// cell. x is tested before z, so a corner cell changes the width. Changes on the x = 0 or z =
	/// 0 side shift every cell by one; changes on the far side do not shift anything. An interior
	/// cell does nothing. Example: width 4, x = 0, type 1 gives width 5, and old (0, z) moves to
	/// (1, z).
	/// </summary>
	private void expand(int type,int x, int z){
		int cache_width = width;
		int cache_height = height;
		int xExpand = 0;
		int zExpand = 0;
		bool isCanExpand = true;
		
		if( x == 0 )
		{
			if( type == 1 )
			{
				width = width + 1;
				xExpand = 1;
			}
			else
			{
				width = width - 1;
				xExpand = -1;
			}
			Debug.Log("x0");
		}
		else if( x == (width-1) )
		{
			if( type == 1 )
			{
				width = width + 1;
			}
			else
			{
				width = width - 1;
			}
			Debug.Log("xx");
		}
		else if( z == 0 )
		{
			if( type == 1 )
			{
				height = height + 1;
				zExpand = 1;
			}
			else
			{
				height = height - 1;
				zExpand = -1;
			}
			Debug.Log("z0");
		}
		else if( z == (height-1) )
		{
			if( type == 1 )
			{
				height = height + 1;
			}
			else
			{
				height = height - 1;
			}
			Debug.Log("zz");
		}
		else
		{
			isCanExpand = false;
		}
		
		if( isCanExpand == true )
		{
			// New cells default to height 1 and element 0 and have no units, decorations or
			// replacement tiles.
			int[,] newMap = new int[width,height];
			element[,] newElements = new element[width,height];
			Unit[,] newUnits = new Unit[width,height];
			GridDecors[,] newGrids =  new GridDecors[width,height];
			RePlaceTile[,] newReplace_tiles =  new RePlaceTile[width,height];
			for(int x_=0;x_<width;x_++){
				for(int z_=0;z_<height;z_++){
					newMap[x_,z_] = 1;
					newElements[x_,z_] = new element(0);
				}
			}
			// Copies every old cell to its shifted position and drops cells that fall outside the
			// new size; stored coordinates in units, decorations and replacement tiles are updated
			// to match.
			for(int x_=0;x_<cache_width;x_++){
				for(int z_=0;z_<cache_height;z_++){
					int newX = x_ + xExpand;
					int newZ = z_ + zExpand;
					if(newX < width && newZ < height && newX >= 0 && newZ >= 0){
						newMap[newX,newZ] = maps[x_,z_];
						newElements[newX,newZ] = elements[x_,z_];
						if( units[x_,z_] != null ){
							newUnits[newX,newZ] = units[x_,z_];
							newUnits[newX,newZ].data.x = newX;
							newUnits[newX,newZ].data.y = newZ;
						}
						if( grids[x_,z_] != null ){
							newGrids[newX,newZ] = grids[x_,z_];
							foreach(Decors d in newGrids[newX,newZ].map_decors){
								d.x = newX;
								d.y = newZ;
							}
						}
						if( replace_tiles[x_,z_] != null ){
							newReplace_tiles[newX,newZ] = replace_tiles[x_,z_];
							newReplace_tiles[newX,newZ].x = newX;
							newReplace_tiles[newX,newZ].y = newZ;
						}
					}
				}
			}
			
			maps = newMap;
			elements = newElements;
			units = newUnits;
			grids = newGrids;
			replace_tiles = newReplace_tiles;
			
			
			// Writes the resized quest to the area file, then reloads the scene so Enter rebuilds
			// everything from the saved data.
			output();
			
			StartCoroutine(Wait(1000.0f));
			
			Application.LoadLevel("StagePreview");
		}
		
	}
	
	
	// stage編號與地圖編號關聯
	
	public void ChangeStagePreview() {
		SceneController scene = SceneController.GetInstance();
        if (String.IsNullOrEmpty(InputAreaId.value) || String.IsNullOrEmpty(InputStageId.value))
            return;
        QuestPassData.AreaID = Convert.ToInt32(InputAreaId.value);
        QuestPassData.StageID = Convert.ToInt32(InputStageId.value);
        QuestPassData.isPreview = true;
        QuestPassData.allyIsFriend = true;
        QuestPreviewObject.ForceLoadQuests(QuestPassData.AreaID);

        QuestPreviewObject q = QuestPreviewObject.GetQuestObject(QuestPassData.StageID, QuestPassData.AreaID);
        if (q == null)
            showMsg("是否建立新檔", delegate(GameObject g)
            {
                inputNewOption();
            }, delegate(GameObject g)
            {
                Debug.Log("NO");
            });
        else
            Application.LoadLevel("StagePreview");
	}
	
	/// <summary>
	/// Sets a cell's element id (-1 keeps the current one) and rebuilds its road object. Heights
	/// and ids are flattened x-major (index z + x * height) for RoadPreviewGenerater, whose angle
	/// is converted from radians to degrees. With nineSearch the 3x3 neighbourhood, including the
	/// cell itself, is rebuilt once more without further recursion, so adjoining roads can update
	/// their shape.
	/// </summary>
	private void setElement(int x,int z,int id=-1,bool nineSearch=false){
		if(id != -1){
			elements[x,z].id = id;
			selectCubes[x,z].renderer.material.color = getTileColor(x,z);
		}
		
		// The old road object is always destroyed, even when no new road is produced.
		if(elements[x,z].obj){
			Destroy(elements[x,z].obj);
		}
		
		
		
		int[] replaces = new int[width*height];
		int[] boxs = new int[width*height];
		int index = 0;
		
		
		for(int x_=0;x_<width;x_++){
			for(int z_=0;z_<height;z_++){
				boxs[index] = maps[x_,z_];
				replaces[index] = elements[x_,z_].id;
				index++;
			}
		}
		
		float newR = 0;
		int type = 0;
		GameObject newRoad = null;
		RoadPreviewGenerater.RoadAngle ra = RoadPreviewGenerater.GetRoadAngle(boxs,replaces,width,height,z,x);
		if(ra != null){
			type = (int)ra.type;
			newR = ra.angle/(Mathf.PI)*180;
			// Type 1 picks one of four prefabs by angle bucket, for example 90 degrees gives
			// suffix "_2" and 180 gives "_3"; other types use one prefab and are rotated by the
			// angle instead.
			if(type != 1){
				newRoad = (GameObject)AssetManager.GetInstance().LoadAsset("Tiles/"+theme+"/Object/road/r"+type.ToString(),typeof(GameObject));
			}
			else{
				string path = "Tiles/"+theme+"/Object/road/r"+type.ToString()+"_";
				if(newR < 1){
					path += "1";
				}
				else if(newR < 91){
					path += "2";
				}
				else if(newR < 181){
					path += "3";
				}
				else{
					path += "4";
				}
				newRoad = (GameObject)AssetManager.GetInstance().LoadAsset(path,typeof(GameObject));
			}
		}
		if(newRoad != null){
			Transform tilePool = GameObject.Find("TileRoot").transform;
			Quaternion angleT= new Quaternion ();
			angleT.eulerAngles = new Vector3(270, 0, 0);
			// Road height is (level + 1) * 0.5, so level 2 gives 1.5.
			float h = (boxs[z+x*height]+1)*0.5f;
			GameObject q = Instantiate (newRoad, new Vector3 (x, h, z), angleT) as GameObject;
			q.transform.parent = tilePool;
			if(type != 1){
				q.transform.Rotate(new Vector3(0, 0, 1), newR);
			}
			elements[x,z].obj = q.gameObject;
		}
		
		if(nineSearch){
			for(int xx=-1;xx<2;xx++){
				int realX = x + xx;
				for(int zz=-1;zz<2;zz++){
					int realZ = z + zz;
					if(realX < width && realX > -1 && realZ < height && realZ > -1){
						setElement(realX,realZ,-1,false);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Removes the unit at the selected cell and destroys its scene object; nothing happens on an
	/// empty cell.
	/// </summary>
	private void delUnit(int x,int z){
		if(units[targetX,targetZ] != null){
			Destroy(units[targetX,targetZ].getObj());
			units[targetX,targetZ] = null;
		}
		
	}
	/// <summary>
	/// Swaps the model of an existing unit at the selected cell for the asset named buildId,
	/// keeping its type and slot data. Enemies take the parsed id; other types keep theirs. The
	/// direction is reset to 6, and int.Parse throws on non-numeric ids.
	/// </summary>
	private void editUnit(string buildId,int x,int z){
		GameObject newObj = newUnit(buildId, x, z);
		if(newObj == null){
			return;
		}
		string type = string.Empty;
		QuestPreviewObject.UnitSlot oldData = null;
		if(units[targetX,targetZ] != null){
			Destroy(units[targetX,targetZ].getObj());
			type = units[targetX,targetZ].type;
			oldData = units[targetX,targetZ].data;
			units[targetX,targetZ] = null;
		}
		else{
			return;
		}
		
		if(buildId == string.Empty){
			showMsg("id不得空白",null,null);
			return;
		}
		assertLabel.value = buildId;
		int newId = int.Parse(buildId);
		
		if(units[targetX,targetZ] == null){
			QuestPreviewObject.UnitSlot a = oldData;
			if(type == "e") a.id = newId;
			a.x = targetX;
			a.y = targetZ;
			a.dir = 6;
			units[targetX,targetZ] = new Unit(type,a);
		}
		Unit u = units[targetX,targetZ];
		u.setObj(newObj.gameObject);
	}
	/// <summary>
	/// Places a unit of the given type at the selected cell. Pressing the same type again on an
	/// occupied cell only removes the unit, which acts as a toggle; a different type replaces it.
	/// The stored id is -1 for "u", -2 for "s" and the parsed build id for "e", while the model
	/// always comes from "Unit/" + buildId.
	/// </summary>
	private void addUnit(string type,string buildId,int x,int z){
		
		if(units[targetX,targetZ] != null){
			if(units[targetX,targetZ].type == type){
				Destroy(units[targetX,targetZ].getObj());
				units[targetX,targetZ] = null;
				
				return;
			}
			Destroy(units[targetX,targetZ].getObj());
			units[targetX,targetZ] = null;
		}
		
		int newId = -1;
		if(assertLabel.value != string.Empty ){
			buildId = assertLabel.value;
		}
		
		//show msg if buildId is empty
		if(buildId == string.Empty){
			showMsg("id不得空白",null,null);
			return;
		}
		
		switch(type){
		case "u": newId = -1;break;
		case "e": newId = int.Parse(buildId);break;
		case "s": newId = -2;break;
		}
		
		
		// newUnit returns null for a cell of height 0 or a missing asset, in which case the cell
		// stays empty.
		GameObject newObj = newUnit(buildId, targetX, targetZ);
		if(newObj){
			if(units[targetX,targetZ] == null){
				QuestPreviewObject.UnitSlot a = new QuestPreviewObject.UnitSlot();
				a.id = newId;
				a.x = targetX;
				a.y = targetZ;
				a.dir = 6;
				units[targetX,targetZ] = new Unit(type,a);
			}
			Unit u = units[targetX,targetZ];
			u.setObj(newObj.gameObject);
			
		}
		
		
		
	}
	
	/// <summary>
	/// Places a replacement tile only on a cell without one. The model is made through addDecor
	/// without adding it to the cell's decoration list, the id is the build id without its first
	/// character ("a12" gives 12), and the direction is 4. The first "t" tile object at the same
	/// position is then destroyed.
	/// </summary>
	private void addRep(string buildId,int x,int z){
		if(buildId == string.Empty){
			showMsg("物件名稱不得空白",null,null);
			return;
		}
		
		if(replace_tiles[x,z] == null){
			Decors d = addDecor(buildId,x,z,true);
			if(d != null){
				int newId = int.Parse(buildId.Substring(1));
				replace_tiles[x,z] = new RePlaceTile(newId,x,z,4);
				d.getObj().transform.eulerAngles = new Vector3(-90, SceneController.RotationFromDir(4), 0);
				replace_tiles[x,z].setObj(d.getObj().gameObject);
				Destroy(d.getObj().GetComponent<Grid>());
				
				Transform tilePool = GameObject.Find("TileRoot").transform; 
				foreach(Transform child in tilePool){
					// Positions are compared to the integer cell coordinates exactly; objects are
					// placed at whole x and z values.
					if(child.gameObject.transform.position.x == x){
						if(child.gameObject.transform.position.z == z){
							if(child.gameObject.name.Substring(0,1) == "t"){
							Destroy(child.gameObject);
								break;
							}
							
						}
					}
				
				}
				
				
				
			}
			
		}
	}
	
	/// <summary>
	/// Deleting a replacement tile restores the plain tile for the cell's stored height.
	/// </summary>
	private void removeRep(int x,int z){
		if(replace_tiles[x,z] != null){
			Destroy(replace_tiles[x,z].getObj());
			replace_tiles[x,z] = null;
			createMap(x, z, maps[x,z]);
		}
		
	}
	
	/// <summary>
	/// Loads the decoration model at the selected cell and wraps it with id from the build id minus
	/// its first character, dir 6 and block 0. It is added to the cell's list unless it is meant to
	/// be a replacement tile.
	/// </summary>
	private  Decors addDecor(string buildId,int x,int z,bool isRepTile=false){
		GameObject newObj = newDecor(buildId,targetX,targetZ);
		if(newObj == null){
			return null;
		}
		
		if( grids[targetX,targetZ] == null ){
			grids[targetX,targetZ] = new GridDecors();
		}
		GridDecors g = grids[targetX,targetZ];
		int newId = int.Parse(buildId.Substring(1));
		Decors d = new Decors(newId,targetX,targetZ,6,0);
		d.setObj(newObj.gameObject);
		if(!isRepTile){
			g.map_decors.Add(d);
		}
		return d;
	}
	
	/// <summary>
	/// Loads "Unit/" + buildId at the cell, lifted to getHeight of its level; it returns null and
	/// shows a message for an empty or unknown id, and returns null with no message on a level-0
	/// cell.
	/// </summary>
	private GameObject newUnit(string buildId,int x,int z){
		
		if(buildId == string.Empty){
			showMsg("id不得空白",null,null);
			return null;
		}
		
		
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		string assetPath = "Unit/" + buildId;
		Quaternion angle = new Quaternion();
		angle.eulerAngles = new Vector3(0, 0, 0);
		UnityEngine.Object asset = AssetManager.GetInstance().LoadAsset( assetPath, typeof(GameObject) );
		if(asset == null){
			showMsg("無效的ID",null,null);
			return null;
		}
		if( maps[x,z] > 0 ){
			float h = getHeight(maps[x,z].ToString());
			GameObject u = Instantiate (asset, new Vector3 (x, h, z), angle) as GameObject;
			u.transform.parent = tilePool;
			return u;
		}
		
		
		return null;
		
	}
	/// <summary>
	/// Same as newUnit for decoration assets from the theme's Object folder, with the model turned
	/// 270 degrees about x.
	/// </summary>
	private GameObject newDecor(string buildId,int x,int z){
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		string assetPath = "Tiles/"+theme+"/Object/" + buildId;
		Quaternion angle = new Quaternion();
		angle.eulerAngles = new Vector3(270, 0, 0);
		UnityEngine.Object asset = AssetManager.GetInstance().LoadAsset( assetPath, typeof(GameObject) );
		if(asset == null){
			showMsg("無效的ID",null,null);
			return null;
		}
		if( maps[x,z] > 0 ){
			float h = getHeight(maps[x,z].ToString());
			GameObject u = Instantiate (asset, new Vector3 (x, h, z), angle) as GameObject;
			u.transform.parent = tilePool;
			return u;
		}
		return null;
		
	}
	
	/// <summary>
	/// Returns the first decoration at the selected cell whose object is active; after selectDecor
	/// that is the single shown one.
	/// </summary>
	private Decors getDecor(){
		// 可能會有多個重疊decor 找出其中一個顯示我
		if(grids[targetX,targetZ] != null ){
			foreach(Decors obj in grids[targetX,targetZ].map_decors ){
				if(obj.getObj().active){
					return obj;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Replaces the model of the shown decoration with the asset in assertLabel, keeping its
	/// direction and reapplying the rotation.
	/// </summary>
	private void changDecorId(){
		Decors d = getDecor();
		if(d != null){
			GameObject newObj = newDecor(assertLabel.value,targetX,targetZ);
			if(newObj){
				Destroy(d.getObj());
				d.setObj(newObj.gameObject);
				d.id = int.Parse(assertLabel.value.Substring(1));
				d.getObj().transform.eulerAngles = new Vector3(-90, SceneController.RotationFromDir(d.dir), 0);
			}
		}
		
	}
	
	
	
	/// <summary>
	/// Directions cycle through 0..8 and wrap to 0 after 8; the model's y rotation comes from
	/// SceneController.RotationFromDir.
	/// </summary>
	public void unitRotation(){
		if(units[targetX,targetZ] != null){
			units[targetX,targetZ].data.dir++;
			if(units[targetX,targetZ].data.dir > 8){
				units[targetX,targetZ].data.dir = 0;
			}
			units[targetX,targetZ].getObj().transform.eulerAngles = new Vector3(0, SceneController.RotationFromDir(units[targetX,targetZ].data.dir), 0);
			
		}
		
	}
	/// <summary>
	/// Removes the shown decoration at the selected cell from that cell's list and destroys its
	/// object.
	/// </summary>
	public void delDecor(int x,int z){
		Decors d = getDecor();
		if( d != null && grids[x,z] != null ){
			GridDecors g = grids[x,z];
			g.map_decors.Remove(d);
			Destroy(d.getObj());
		}
	}
	/// <summary>
	/// Sets block on every decoration of the cell and turns the select cube 45 degrees for block 1,
	/// the same marking getTileR applies at creation; an empty cell is left unchanged.
	/// </summary>
	public void setBlock(int block){
		bool isremove = false;
		if(grids[targetX,targetZ] != null){
			foreach(Decors d in grids[targetX,targetZ].map_decors){
				d.block = block;
				isremove = true;
			}
		}
		if(isremove == true){
			selectCubes[targetX,targetZ].transform.eulerAngles = new Vector3(0, block == 1 ? 45 : 0, 0);
		}
		
	}
	public void decorRotation(){
		Decors d = getDecor();
		if(d == null) return;
		d.dir++;
		if(d.dir > 8){
			d.dir = 0;
		}
		d.getObj().transform.eulerAngles = new Vector3(-90, SceneController.RotationFromDir(d.dir), 0);
	}
	/// <summary>
	/// Hides every decoration at the cell and shows one, chosen by objectIndex, which wraps at both
	/// ends. Example: 3 decorations, index 2, add 1 gives 3, which wraps to 0. The shown asset name
	/// without "(Clone)" goes into assertLabel so the other keys can reuse it.
	/// </summary>
	public void selectDecor(int add){
		objectIndex = objectIndex + add;
		List<GameObject> list = new List<GameObject>();
		if(grids[targetX,targetZ] != null ){
			foreach(Decors d in grids[targetX,targetZ].map_decors ){
				d.getObj().SetActive(false);
				list.Add(d.getObj());
			}
		} 
		if(list.Count == 0) return;
		if(objectIndex >= list.Count){
			objectIndex = 0;
		}
		if(objectIndex < 0){
			objectIndex = list.Count-1;
		}
		
		assertLabel.value = list[objectIndex].name.Replace("(Clone)",string.Empty);
		list[objectIndex].SetActive(true);
		
	}
	/// <summary>
	/// Toggles all non-tile objects under TileRoot; objects whose names start with "t" are never
	/// touched. Replacement tile objects are then forced active again.
	/// </summary>
	public void enabledAllObj(){
		isenabledAllObj = !isenabledAllObj;
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		foreach(Transform child in tilePool){
			if(child.gameObject.name.Substring(0,2)=="t1" && !child.gameObject.renderer.enabled) continue;
			if( child.gameObject.name.Substring(0,1)=="t" ) continue;
			child.gameObject.SetActive(isenabledAllObj);
		}
		for(int z=0;z<height;z++){
			for(int x=0;x<width;x++){
				if(replace_tiles[x,z] != null){
					GameObject o = replace_tiles[x,z].getObj();
					if( o ){
						replace_tiles[x,z].getObj().SetActive(true);
					}
				}
				
			}
		}
	}
	/// <summary>
	/// Reactivates every "o"-named object at the selected cell, undoing what selectDecor hid;
	/// selectCubeClicked calls it before moving the selection.
	/// </summary>
	public void recover(){
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		foreach(Transform child in tilePool){
			if(child.gameObject.transform.position.x == targetX){
				if(child.gameObject.transform.position.z == targetZ){
					if(child.gameObject.name.Substring(0,1) == "o"){
					child.gameObject.SetActive(true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Changes the selected cell's level within 0..3 and ignores steps outside that range. The old
	/// tile object is replaced unless a replacement tile covers the cell, and other objects and the
	/// select cube move to (level + 1) * 0.5, so level 3 gives 2.0. At level 0 every object at the
	/// cell is destroyed. Roads around the cell are rebuilt last.
	/// </summary>
	public void mapHeightAdd(int add){
		int newHeight = maps[targetX,targetZ] + add;
		if(newHeight < 0) return;
		if(newHeight > 3) return;
		maps[targetX,targetZ] = newHeight;
		
		
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		foreach(Transform child in tilePool){
			if(child.gameObject.transform.position.x == targetX){
				if(child.gameObject.transform.position.z == targetZ){
					if(child.gameObject.name.Substring(0,1) == "t"){
						Destroy(child.gameObject);
						break;
					}
				}
				
			}
			
		}
		float height;
		
		if(maps[targetX,targetZ] > 0){
			
			height = (maps[targetX,targetZ]+1)*0.5f;
			
			if(getReplace_tile(targetX,targetZ) == null){
				createMap(targetX, targetZ, maps[targetX,targetZ]);
			}
		

			foreach(Transform child in tilePool){
				if(child.gameObject.transform.position.x == targetX){
					if(child.gameObject.transform.position.z == targetZ){
						if(child.gameObject.name.Substring(0,1) != "t"){
							child.gameObject.transform.position = new Vector3(child.gameObject.transform.position.x, height, child.gameObject.transform.position.z);
						}
					}
				}
				
			}
			Transform cubePool = GameObject.Find("SelectTileRoot").transform;
			
			foreach(Transform cube in cubePool){
				if(cube.gameObject.transform.position.x == targetX){
					if(cube.gameObject.transform.position.z == targetZ){
						if(cube.gameObject.name.Substring(0,1) != "t"){
							cube.gameObject.transform.position = new Vector3(cube.gameObject.transform.position.x, height, cube.gameObject.transform.position.z);
						}
					}
				}
				
			}
			
		}else{
			foreach(Transform child in tilePool){
				if(child.gameObject.transform.position.x == targetX){
					if(child.gameObject.transform.position.z == targetZ){
						Destroy(child.gameObject);
					}
				}
			}
		}
		setElement(targetX,targetZ,-1,true);
	}
	/// <summary>
	/// Creates the plain tile for level h at ground height; PreviewGrid is added and the Grid
	/// component disabled.
	/// </summary>
	private void createMap(int x,int y,int h){
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		string path = "Tiles/"+theme+"/t"+h.ToString();
		GameObject p = null;
		Quaternion angle= new Quaternion ();
		angle.eulerAngles = new Vector3(270, 0, 0);
		p = Instantiate (AssetManager.GetInstance().LoadAsset( path, null), new Vector3 (x, 0, y), angle) as GameObject;
		p.transform.parent = tilePool;
		p.AddComponent<PreviewGrid>();
		p.GetComponent<Grid>().enabled = false;
	}
	
	/// <summary>
	/// Maps a level string to the y used for units, decorations and select cubes: "2" gives 1.6,
	/// "3" gives 2.1, and anything else, including "0" and "1", gives 1.1.
	/// </summary>
	private float getHeight(string h){
		if(h == "2"){
			return 1.6f;
		}
		else if(h == "3"){
			return 2.1f;
		}
		
		return 1.1f;
		
	}
	
	/// <summary>
	/// Select cube tint chosen by element id, each with alpha 0.2.
	/// </summary>
	private Color getTileColor(int x,int z){
		switch(elements[x,z].id){
		case 0: return new Color(255, 255, 255, 0.2f);
		case 1: return new Color(0, 255, 0, 0.2f);
		case 99: return new Color(0, 0, 0, 0.2f);
		default: return new Color(255, 255, 255, 0.2f);
			
		}
	}
	/// <summary>
	/// 45 when any decoration on the cell blocks, else 0; used for the select cube's y rotation.
	/// </summary>
	private float getTileR(int x,int z){
		if( grids[x,z] != null ){
			foreach(Decors d in grids[x,z].map_decors){
				if(d.block == 1){
					return 45;
				}
			}
		}
		
		return 0;
	}
	
	private RePlaceTile getReplace_tile(int x,int z){
		return replace_tiles[x,z];
	}
	
	/// <summary>
	/// Builds one flat, clickable select cube per cell, then links the existing stage objects under
	/// TileRoot to the grids by the first letter of their name. "t" tiles lift the cube to the cell
	/// height, "r" objects become road objects, and "o" objects become replacement tiles (when they
	/// carry PreviewGrid) or fill decorations with the same id that have no object yet. Any other
	/// object is taken as the cell's unit. Finally it lists the prefab names in the VillageNight
	/// Object folder.
	/// </summary>
	public void createSelectTile(){
		
		Transform cubePool = GameObject.Find("SelectTileRoot").transform; 
		Quaternion angle= new Quaternion ();
		angle.eulerAngles = new Vector3(0, 0, 0);
		selectCubes = new GameObject[width,height];
		for(int z=0;z<height;z++){
			for(int x=0;x<width;x++){
				GameObject d = Instantiate (selectTilePrefab, new Vector3 (x, 1.1f, z), angle) as GameObject;
				d.transform.localScale = new Vector3(0.6f, 0.01f, 0.6f);
				d.transform.parent = cubePool;
				SelectCube sc = d.GetComponent<SelectCube>();
				sc.x = x;
				sc.z = z;
				selectCubes[x,z] = d;
				d.renderer.material.color = getTileColor(x,z);
				d.transform.eulerAngles = new Vector3(0, getTileR(x,z), 0);
				sc.onClicked += new SelectCube.ClickAction( selectCubeClicked );
			}
		}
		
		Transform tilePool = GameObject.Find("TileRoot").transform; 
		foreach(Transform child in tilePool){
			
			Debug.Log(child.gameObject.name);
			if(child.gameObject.name.Substring(0,2)=="t1"){
			if(!child.gameObject.renderer.enabled){
				continue;	
			}
			}
			// World x and z are rounded to the integer cell indices.
			int x = System.Convert.ToInt32(child.gameObject.transform.position.x);
			int z = System.Convert.ToInt32(child.gameObject.transform.position.z);
			if(child.gameObject.name.Substring(0,1)=="t"){
				Destroy(child.gameObject.GetComponent<Grid>());
			
				float height = getHeight(maps[x,z].ToString());
				
				selectCubes[x,z].transform.position = new Vector3(selectCubes[x,z].transform.position.x, height, selectCubes[x,z].transform.position.z);
			}else if(child.gameObject.name.Substring(0,1)=="r"){
				elements[x,z].obj = child.gameObject;
			}else if(child.gameObject.name.Substring(0,1)=="o"){
				
				bool isremove = false;
				
				if(getReplace_tile(x,z) != null){
				if(child.gameObject.GetComponent<PreviewGrid>() != null){
					isremove = true;
					Destroy(child.gameObject.GetComponent<Grid>());
				
					float height = getHeight(maps[x,z].ToString());
				
					selectCubes[x,z].transform.position = new Vector3(selectCubes[x,z].transform.position.x, height, selectCubes[x,z].transform.position.z);
					replace_tiles[x,z].setObj(child.gameObject);
				}
				}
				
				if(grids[x,z] != null){
					// Decorations are matched by the numeric part of the object name, so two
					// objects with the same id fill two entries in list order.
					if(!isremove){
						foreach(Decors d in grids[x,z].map_decors){
							if(d.getObj() == null){
								if(d.id == int.Parse(child.gameObject.name.Substring(1).Replace("(Clone)",string.Empty))){
									d.setObj(child.gameObject);
								}
							}
						}
					}
				}
			}else{
				if(units[x,z] != null){
					units[x,z].setObj(child.gameObject);
				}
			}
		}
		
		
		objectList = new List<string>();
		
		string[] filePaths = Directory.GetFiles(UnityEngine.Application.dataPath+"/Bundles/Resources/Tiles/VillageNight/Object","*.prefab");
		foreach(string p in filePaths){
			// The file name is taken after the last backslash, with ".prefab" removed.
			string[] arr = p.Split(new char[]{'\\'});
			string str = arr[arr.Length-1];
			str = str.Replace(".prefab",string.Empty);
			objectList.Add(str);
		}
		
		
	}
	
	/// <summary>
	/// Returns the list entry add steps from id, wrapping at both ends. An id not in the list
	/// starts at index Count, so add 1 wraps to 0 and add -1 gives the last entry.
	/// </summary>
	private string getNextObject(string id,int add){
		int listId = 0;
		for(listId=0;listId<objectList.Count;listId++){
			if(id == objectList[listId]){
				break;
			}
		}
		listId += add;
		if(listId >= objectList.Count){
			listId = 0;
		}
		if(listId < 0){
			listId = objectList.Count-1;
		}
		return objectList[listId];
	}
	
	/// <summary>
	/// recover runs while the old target is still set, so hidden decorations there are shown again
	/// before the selection moves; the old cube gets its element colour back and the new one turns
	/// red.
	/// </summary>
	private void selectCubeClicked(int x,int z){
		recover();
		if(targetX != -1 && targetZ != -1){
			selectCubes[targetX,targetZ].renderer.material.color = getTileColor(targetX,targetZ);
		}
		
		selectCubes[x,z].renderer.material.color = new Color(255, 0, 0, 1f);
		targetZ = z;
		targetX = x;
	}
	
	/// <summary>
	/// The first press always selects (0,0) whatever the direction; later moves are clamped to the
	/// grid edges.
	/// </summary>
	private void seleclMove(int x,int z){
		
		if(targetX == -1 && targetZ == -1){
			selectCubeClicked(0, 0);
		}
		else{
			int newZ = targetZ + z;
			int newX = targetX + x;
			if(newZ < 0){
				newZ = 0;
			}
			else if(newZ >= height){
				newZ = height - 1;
			}
			if(newX < 0){
				newX = 0;
			}
			else if(newX >= width){
				newX = width - 1;
			}
			
			
			selectCubeClicked(newX, newZ);
		}
	}
	
	/// <summary>
	/// Cycles modes 0, 1, 2 and shows the matching panel; entering settings fills its inputs from
	/// the loaded quest.
	/// </summary>
	public void changMode(){
		modeIndex ++;
		if(modeIndex >= modeList.Count){
			modeIndex = 0;
		}
		modeLabel.text = modeList[modeIndex];
		mapModelist.SetActive(modeIndex==0);
		decorModelist.SetActive(modeIndex==1);
		settingModelist.SetActive(modeIndex==2);
		if(modeIndex == 2){
			UIInput newName = settingModelist.transform.Find("namePanel").GetComponentInChildren<UIInput>();
			newName.value = sc.quest.name;
			UIInput newTheme = settingModelist.transform.Find("themePanel").GetComponentInChildren<UIInput>();
			newTheme.value = sc.quest.theme;
			UIInput newWidth = settingModelist.transform.Find("widthPanel").GetComponentInChildren<UIInput>();
			newWidth.value = sc.quest.width.ToString();
			UIInput newHeight = settingModelist.transform.Find("heightPanel").GetComponentInChildren<UIInput>();
			newHeight.value = sc.quest.height.ToString();
		}
	}
	private Vector3 closePosition = new Vector3(0, 0, 0);
	private Vector3 openPosition = new Vector3(0, 210, 0);
	/// <summary>
	/// Slides the skill panel between the two stored positions over 0.47 seconds and flips
	/// isSkillOpen.
	/// </summary>
	public void OpenSkillList()
	{
		TweenParms tp = new TweenParms();
		if(isSkillOpen){
			tp.Prop("localPosition", closePosition);
			isSkillOpen = false;
		}
		else{
			tp.Prop("localPosition", openPosition);
			isSkillOpen = true;
		}
		tp.Ease(EaseType.EaseOutQuad);
		HOTween.To (SkillUI.transform, 0.47f, tp);
	}
	
	/// <summary>
	/// Builds a QuestData from sc.quest's metadata and the editor grids, serializes it, and puts
	/// the map arrays one x column per line and list objects one per line. It then replaces the
	/// current stage's text in the area file, found with getReplaceString, and writes the file back
	/// as UTF-8 without BOM.
	/// </summary>
	public void output(){
		questData = new QuestData(width,height);
		questData.id = sc.quest.id;
		questData.name = sc.quest.name;
		questData.level = sc.quest.level;
		questData.levels = sc.quest.levels;
		questData.cost = sc.quest.cost;
		questData.theme = theme;
		
		questData.rewardGolds = sc.quest.rewardGolds;
		questData.firstRewards = sc.quest.firstRewards;
		questData.specialRewards = sc.quest.specialRewards;
		questData.specialRewards_probability = sc.quest.specialRewards_probability;
		questData.normalRewards = sc.quest.normalRewards;
		questData.normalRewards_probability = sc.quest.normalRewards_probability;
		questData.exps = sc.quest.exps;
		
		questData.MaxTurn = sc.quest.MaxTurn;
		questData.turnBonusThres = sc.quest.turnBonusThres;
		questData.turnBonusRewardIDs = sc.quest.turnBonusRewardIDs;
		questData.levelBonusThres = sc.quest.levelBonusThres;
		questData.levelBonusRewardIDs = sc.quest.levelBonusRewardIDs;
		
		questData.events = sc.quest.events;
		questData.prevQuests = sc.quest.prevQuests;
		questData.BG = sc.quest.BG;
		questData.BGM = sc.quest.BGM;
		questData.conditionTypes = sc.quest.conditionTypes;
		questData.conditions = sc.quest.conditions;
		
		// The editor array is shared by reference, not copied.
		questData.map = maps;
		
		for(int x=0;x<width;x++){
			for(int z=0;z<height;z++){
				questData.map_element[x,z] = elements[x,z].id;
			}
		}
		
		// Units of type "e" go to enemys and every other type to allies, as dictionaries built by
		// ObjectFormat.
		foreach (Unit obj in units) {
			if(obj != null){
				questData.addUnit(obj.type, new ObjectFormat(obj.data.id,obj.data.x,obj.data.y,obj.data.dir,obj.data.levels,obj.data.hp,obj.data.ud));
			}
		}
		
		foreach (GridDecors gd in grids) {
			if(gd != null){
				foreach(Decors obj in gd.map_decors){
					questData.addDecor(obj);
				}
			}
		}
		
		foreach (RePlaceTile obj in replace_tiles) {
			if(obj != null){
				questData.replace_tiles.Add(obj);
			}
		}
		
		JsonWriter writer = new JsonWriter();
		JsonMapper.ToJson(questData, writer);
		
		UTF8Encoding utf8Decoder = new UTF8Encoding(false);
		string outputStr = writer.ToString();

		
		
		outputStr = formatOutputStr(outputStr,"\"map\":[",questData.map,width,height);
		outputStr = formatOutputStr(outputStr,"\"map_element\":[",questData.map_element,width,height);
		outputStr = formatNormalOutputStr(outputStr,"\"map_decors\":[");
		outputStr = formatNormalOutputStr(outputStr,"\"replace_tiles\":[");
		outputStr = formatNormalOutputStr(outputStr,"\"enemys\":[");
		outputStr = formatNormalOutputStr(outputStr,"\"allies\":[");
		
		string a = File.ReadAllText(UnityEngine.Application.dataPath+"/Resources/StaticData/QuestData/"+QuestPassData.AreaID+".txt");
		
		string temp = getReplaceString(a,questData.name,questData.id);
		// string.Replace swaps every occurrence of the stage text, not only the first.
		outputStr = a.Replace(temp,outputStr);
		File.WriteAllText(UnityEngine.Application.dataPath+"/Resources/StaticData/QuestData/"+QuestPassData.AreaID+".txt",outputStr,utf8Decoder);
		showMsg("儲存成功",null,null);
	}
	/// <summary>
	/// Returns the text of one stage object: from the "{" before the first occurrence of name to
	/// the "}" after the following "conditions". A stage whose id is at least the quest count of
	/// the current area runs to the last character, which is not included.
	/// </summary>
	private string getReplaceString(string temp,string name,int id){
		QuestPreviewObject[] atemps = QuestPreviewObject.GetQuestObjects(QuestPassData.AreaID);
		int startIndex = temp.IndexOf(name);
		
		startIndex = temp.LastIndexOf("{",startIndex);
		int endIndex = 0;
		if( id >= atemps.Length )
			endIndex = temp.Length - 1;
		else
		{
			endIndex = temp.IndexOf("conditions",startIndex);
			endIndex = temp.IndexOf("}",endIndex) + 1;
			
		}
		return temp.Substring(startIndex,endIndex-startIndex);
	}
	
	/// <summary>
	/// Shows msg at full alpha. With no callbacks it fades out over 0.3 seconds after 1.2 seconds.
	/// With both callbacks it adds YES and NO buttons, and the button's name decides which callback
	/// runs. With only _yes it adds a single button. With only _no the panel stays shown without
	/// buttons.
	/// </summary>
	private void showMsg(string msg,Callback _yes = null,Callback _no = null){
		msgPanel.alpha = 1f;
		UILabel msgLabel = msgPanel.GetComponentInChildren<UILabel>();
		msgLabel.text = msg;
		if(_yes == null && _no == null){
			TweenParms tp = new TweenParms();
			tp.Ease(EaseType.Linear);
			tp.Prop("alpha", 0f);
			tp.Delay(1.2f);
			HOTween.To(msgPanel, 0.3f, tp);
		}
		else if(_yes != null && _no != null){
			GameObject btnYes = createButton("YES");
			GameObject btnNo = createButton("NO");
			btnYes.transform.localPosition = new Vector3(320, -145, 0);
			btnNo.transform.localPosition = new Vector3(550, -145, 0);
			UIEventListener.Get(btnYes).onClick += ButtonClick;
			UIEventListener.Get(btnNo).onClick += ButtonClick;
			ret = delegate(GameObject g) {
				Destroy(btnYes);
				Destroy(btnNo);
				msgPanel.alpha = 0f;
				if(g.name == "YES"){
					yes(g);
				}
				else{
					no(g);
				}
			};
			yes = _yes;
			no = _no;
		}
		else if(_yes != null){
			GameObject btnYes = createButton("YES");
			btnYes.transform.localPosition = new Vector3(430, -145, 0);
			UIEventListener.Get(btnYes).onClick += ButtonClick;
			ret = delegate(GameObject g) {
				Destroy(btnYes);
				msgPanel.alpha = 0f;
				yes(g);
			};
			yes = _yes;
		}
	}
	
	/// <summary>
	/// Serialization shape of one stage: map and map_element are indexed [x, z], and enemys and
	/// allies hold the dictionaries from ObjectFormat.
	/// </summary>
	public class QuestData{
		
		public int id;
		public string name;
		public int level;
		public List<int> levels;
		public int cost;
		public string theme;
		
		public int width;
		public int height;
		public int[,] map;
		public int[,] map_element;
		public List<Decors> map_decors;
		public List<RePlaceTile> replace_tiles;

		public List<object> enemys;
		public List<object> allies;
		
		// rewards stuff
		public List<int> rewardGolds;
		public List<int> firstRewards;
		public List<int> specialRewards;
		public List<int> specialRewards_probability;
		public List<int> normalRewards;
		public List<int> normalRewards_probability;
		public List<int> exps;
        // end rewards stuff
        public int MaxTurn;
		public List<int> turnBonusThres;
		public List<int> turnBonusRewardIDs;
		public List<int> levelBonusThres;
		public List<int> levelBonusRewardIDs;
		public List<QuestPreviewObject.Event> events;
		public List<int> prevQuests;
		public string BG;
        public string BGM;
        public List<int> conditionTypes;
		public List<QuestConditionContent> conditions;
        
		/// <summary>
		/// Lists and map_element are created up front; map is filled in later by the caller.
		/// </summary>
		public QuestData(int width,int height){
			this.width = width;
			this.height = height;
			map_decors = new List<Decors>();
			enemys = new List<object>();
			allies = new List<object>();
			replace_tiles = new List<RePlaceTile>();
			map_element = new int[width,height];
		}
		public void addUnit(string type,ObjectFormat d){
			if(type == "e"){
				enemys.Add(d.outputDictionary);
			}else{
				allies.Add(d.outputDictionary);
			}
		}
		public void addDecor(Decors d){
			map_decors.Add(d);
		}
	}
	/// <summary>
	/// Dictionary form of one unit; levels and hp are included only when not null.
	/// </summary>
	public class ObjectFormat{
		public Dictionary<string,object> outputDictionary = new Dictionary<string, object>();
		public List<object> udList = new List<object>();
		
		public ObjectFormat(int id,int x,int y,int dir,int[] levels,int[] hp,QuestPreviewObject.UnitOverride[] ud){
			outputDictionary.Add("id",id);
			outputDictionary.Add("x",x);
			outputDictionary.Add("y",y);
			outputDictionary.Add("dir",dir);
			if(levels != null)
				outputDictionary.Add("levels",levels);
			if(hp != null)
				outputDictionary.Add("hp",hp);
			
			// Every public field of each override is converted to int, and fields equal to -1 are
			// left out of its dictionary.
			if (ud != null)
            {
                for (int i = 0; i < ud.Length; ++i)
                {
                    Dictionary<string, object> ud_d = new Dictionary<string, object>();
                    System.Reflection.FieldInfo[] fields = ud[i].GetType().GetFields();
                    foreach (System.Reflection.FieldInfo fi in fields)
                    {
                        // Convert value to int and see if it's valid (-1)
                        int val = Convert.ToInt32(fi.GetValue(ud[i]));

                        if (val != -1)
                        {
                            // Add field name and value to dict
                            ud_d.Add(fi.Name, val);
                        }
                    }
                    udList.Add(ud_d);
                }
				outputDictionary.Add("ud",udList);
			}
		}
	}
	/// <summary>
	/// Editor record of a unit: type "u", "e" or "s", its quest slot and its scene object.
	/// </summary>
	public class Unit{
		public QuestPreviewObject.UnitSlot data;
		public string type = string.Empty;
		private GameObject _obj = null;
		public Unit( string type,QuestPreviewObject.UnitSlot data )
		{
			this.type = type;
			this.data = data;
		}
		public GameObject getObj()
		{
			return _obj;
		}
		public void setObj(GameObject o)
		{
			_obj = o;
		}
	}
	
	/// <summary>
	/// Cell element id plus the road object setElement built for it, if any.
	/// </summary>
	public class element{
		public int id;
		public GameObject obj = null;
		public element(int id)
		{
			this.id = id;
		}
	}
	public class GridDecors{
		public List<Decors> map_decors = new List<Decors>();

		public GridDecors()
		{
			
		}
	}
	/// <summary>
	/// One decoration on a cell; x and y are updated by expand, and dir and block are edited in
	/// place.
	/// </summary>
	public class Decors{
		public int id;
		public int x;
		public int y;
		public int dir;
		public int block;
		private GameObject _obj = null;
		public Decors(int id,int x,int y,int dir,int block)
		{
			this.id = id;
			this.x = x;
			this.y = y;
			this.dir = dir;
			this.block = block;
		}
		public GameObject getObj()
		{
			return _obj;
		}
		public void setObj(GameObject o)
		{
			_obj = o;
		}
	}
	/// <summary>
	/// One replacement tile; its coordinates follow the cell when expand shifts the grid.
	/// </summary>
	public class RePlaceTile{
		public int id;
		public int x;
		public int y;
		public int dir;
		private GameObject obj = null;
		
		public RePlaceTile(int id,int x,int y,int dir){
			this.id = id;
			this.x = x;
			this.y = y;
			this.dir = dir;
		}
		public GameObject getObj()
		{
			return obj;
		}
		public void setObj(GameObject obj)
		{
			this.obj = obj;
		}
	}
	
	public delegate void Callback (GameObject go);
	
	
	/// <summary>
	/// Shared by all cells, so switching cells continues from the last index until it wraps.
	/// </summary>
	private int objectIndex = 0;
	
	/// <summary>
	/// Asks for confirmation, then reset rebuilds the current stage from the settings inputs.
	/// </summary>
	public void resetQuest(){
		showMsg("將會全部清空 你確定?",delegate(GameObject g)
			{
				reset();
			}
			,delegate(GameObject g)
			{
				
			});
	}
	
	/// <summary>
	/// Replaces the current stage's text with a default quest built from the name, theme, width and
	/// height inputs (int.Parse throws on bad numbers), writes the area file and reloads the scene.
	/// </summary>
	public void reset(){
		
		string newName = getNewInputVale(settingModelist,"namePanel");
		string newTheme = getNewInputVale(settingModelist,"themePanel");
		int newWidth = int.Parse(getNewInputVale(settingModelist,"widthPanel"));
		int newHeight = int.Parse(getNewInputVale(settingModelist,"heightPanel"));
		
		
		
		string newContainer = createNewQuestData(newWidth,newHeight,sc.quest.id,newName,newTheme,1);
		
		string a = File.ReadAllText(UnityEngine.Application.dataPath+"/Resources/StaticData/QuestData/"+QuestPassData.AreaID+".txt");
		
		string temp = getReplaceString(a,sc.quest.name,sc.quest.id);
		newContainer = a.Replace(temp,newContainer);
		
		UTF8Encoding utf8Decoder = new UTF8Encoding(false);
		File.WriteAllText(UnityEngine.Application.dataPath+"/Resources/StaticData/QuestData/"+QuestPassData.AreaID+".txt",newContainer,utf8Decoder);
		showMsg("reset done",null,null);
		StartCoroutine(Wait(10000.0f));
		Application.LoadLevel("StagePreview");
	}
	
	/// <summary>
	/// Only logs the time before and after waiting for duration seconds.
	/// </summary>
	IEnumerator Wait(float duration) {
		Debug.Log("Start Wait() function. The time is: "+Time.time);
	    Debug.Log("Float duration = " + duration);
	    yield return new WaitForSeconds(duration);   //Wait
	    Debug.Log("End Wait() function and the time is: "+Time.time);
	}
	
	
	/// <summary>
	/// Builds the JSON for a default stage: fixed reward lists, MaxTurn 5, every cell at height 1
	/// with element 0, and no units or decorations.
	/// </summary>
	private string createNewQuestData(int width,int height,int id,string name,string theme,int level){
		questData = new QuestData(width,height);
		questData.id = id;
		questData.name = name;
		questData.level = level;
		questData.levels = new List<int>(){1,2,3};
		questData.cost = 1;
		questData.theme = theme;
		
		questData.rewardGolds = new List<int>(){100,200,300};
		questData.firstRewards = new List<int>(){4000,4000,4000};
		questData.specialRewards = new List<int>(){3000,3000,3000};
		questData.specialRewards_probability = new List<int>(){375,500,625};
		questData.normalRewards = new List<int>(){1,8,15};
		questData.normalRewards_probability = new List<int>(){60,100,140};
		questData.exps = new List<int>(){300,624,1008};
		
		questData.MaxTurn = 5;
		questData.turnBonusThres = new List<int>(){0,0,0};
		questData.turnBonusRewardIDs= new List<int>(){0,0,0};
		questData.levelBonusThres = new List<int>(){0,0,0};
		questData.levelBonusRewardIDs= new List<int>(){0,0,0};
		
		questData.events = new List<QuestPreviewObject.Event>();
		questData.prevQuests = new List<int>(){0};
		questData.BG = "1";
		questData.BGM = string.Empty;
		questData.conditionTypes = new List<int>();
		questData.conditions = new List<QuestConditionContent>();

		
		questData.map = new int[width,height];
		questData.map_element = new int[width,height];
		
		for(int x=0;x<width;x++){
			for(int z=0;z<height;z++){
				questData.map[x,z] = 1;
				questData.map_element[x,z] = 0;
			}
		}
		
		JsonWriter writer = new JsonWriter();
		JsonMapper.ToJson(questData, writer);

		
		string outputStr = writer.ToString();
		
		
		outputStr = formatOutputStr(outputStr,"\"map\":["			,questData.map			,width,height);
		outputStr = formatOutputStr(outputStr,"\"map_element\":["	,questData.map_element	,width,height);
		outputStr = formatNormalOutputStr(outputStr,"\"map_decors\":[");
		outputStr = formatNormalOutputStr(outputStr,"\"replace_tiles\":[");

		
		return outputStr;
	}
	
	private string getNewInputVale(GameObject newPanel,string name){
		UIInput newName = newPanel.transform.Find(name).GetComponentInChildren<UIInput>();
		return newName.value;
	}
	
	/// <summary>
	/// Setting modeIndex to 1 before changMode lands on settings mode. Create rewrites the whole
	/// area file with numsPanel stages, where only position StageID - 1 uses the inputs and the
	/// rest are 4x4 placeholders named "name" plus their number. Example: StageID 2 and 3 stages
	/// give placeholders 1 and 3 around the edited stage 2. Both buttons remove the panel.
	/// </summary>
	private void inputNewOption(){
		modeIndex = 1;
		changMode();
		GameObject editPanel = GameObject.Find("EditPanel");
		GameObject newPanel = NGUITools.AddChild(editPanel,NewPanelPrefab);
		newPanel.transform.localPosition =  new Vector3(0,0,0);
		UIInput newWidth = newPanel.transform.Find("widthPanel").GetComponentInChildren<UIInput>();
		Debug.Log(newWidth.value );
		GameObject createButton = newPanel.transform.Find("createButton").gameObject;
		GameObject cancelButton = newPanel.transform.Find("cancelButton").gameObject;
		
		ret = delegate(GameObject g) {
			if(g.name == "createButton"){
				string newName = getNewInputVale(newPanel,"namePanel");
				string newTheme = getNewInputVale(newPanel,"themePanel");
				int newLevel = int.Parse(getNewInputVale(newPanel,"levelPanel"));
				int currentQid = QuestPassData.StageID;
				int newQuestNum = int.Parse(getNewInputVale(newPanel,"numsPanel"));
				int newQuestWidth = int.Parse(getNewInputVale(newPanel,"widthPanel"));
				int newHeight = int.Parse(getNewInputVale(newPanel,"heightPanel"));
				
				string newContainer = "[\n";
				for(int i=0;i<newQuestNum;i++){
					if(currentQid-1 == i){
						newContainer += createNewQuestData(newQuestWidth,newHeight,currentQid,newName,newTheme,newLevel);
					}else{
						newContainer += createNewQuestData(4,4,i+1,"name"+(i+1),"Village",1);
					}
					if(i != newQuestNum-1){
						newContainer += ",\n";
					}
				}
				newContainer += "\n]";
				
				UTF8Encoding utf8Decoder = new UTF8Encoding(false);
				File.WriteAllText(UnityEngine.Application.dataPath+"/Resources/StaticData/QuestData/"+QuestPassData.AreaID+".txt",newContainer,utf8Decoder);
				showMsg("create done",null,null);
				StartCoroutine(Wait(10000.0f));
				Application.LoadLevel("StagePreview");
				
			}
			Destroy(newPanel);
			
			
		};
		
		UIEventListener.Get(createButton).onClick += ButtonClick;
		UIEventListener.Get(cancelButton).onClick += ButtonClick;
	}
	/// <summary>
	/// The button is named after its label, which is how the ret handlers tell YES from NO.
	/// </summary>
	private GameObject createButton(string msg){
		GameObject btnPanel = GameObject.Find("MsgPanel");
		GameObject yesBtn = NGUITools.AddChild(btnPanel,msgBtn);
		UILabel clickMsg = yesBtn.GetComponentInChildren<UILabel>();
		clickMsg.text = msg;
		yesBtn.name = msg;
		return yesBtn;
	}
	
	private void ButtonClick(GameObject g){
		ret(g);
	}
	
	/// <summary>
	/// Puts each object of the array after searchStr on its own line by breaking between "},{"; an
	/// empty array is left as is. The array is taken to end at the first "]" after its start.
	/// </summary>
	private string formatNormalOutputStr(string str,string searchStr){
		int format_start = str.IndexOf(searchStr);
		int format_end = str.IndexOf("]",format_start+searchStr.Length);
		string format_temp = str.Substring(format_start+searchStr.Length,format_end-format_start-searchStr.Length);
		if(format_temp == string.Empty){
			return str;
		}
		string format_outputStr = format_temp;
		
		format_outputStr = "\n"+format_outputStr.Replace("},{", "},\n{" )+"\n";
		
		str = str.Replace(format_temp,format_outputStr);
		
		return str;
	}
	/// <summary>
	/// Rewrites a flat x-major array as one line per x. Example: width 2, height 3, values a..f
	/// gives "\na,b,c,\nd,e,f\n", with no comma after the last value.
	/// </summary>
	private string formatOutputStr(string str,string searchStr,int[,] data,int width,int height){
		
		
		int format_start = str.IndexOf(searchStr);
		int format_end = str.IndexOf("]",format_start+searchStr.Length);
		string format_temp = str.Substring(format_start+searchStr.Length,format_end-format_start-searchStr.Length);
		string format_outputStr = "\n";
		for(int z=0;z<width;z++){
			for(int x=0;x<height;x++){
				if(z == width-1 && x == height-1){
					format_outputStr += data[z,x];
				}
				else{
					format_outputStr += data[z,x]+",";
				}
				
			}
			format_outputStr += "\n";
		}
		
		
		str = str.Replace(format_temp,format_outputStr);
		
		return str;
	}
}
