/*
 * Shows a preview of one quest stage before deployment. Setup finds the stage's QuestObject and
 * lays its height-by-width terrain into a pooled grid of MapCellObject cells. It then marks
 * blocking decorations, enemies and ally slots on those cells, and fills in the turn limit, the
 * bonus labels for the chosen difficulty and the teammate cards. The cell pool lives in
 * mapCellObjList across calls and only grows, so a smaller map reuses the first cells and hides
 * the rest. The parent DeployPage is kept so that the support unit picked there can be read back
 * at the end of Setup.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class QuestInfoPage : UIFramePage {
	/// <summary>
	/// Set at the start of Setup and used only at its end, to ask which support unit is chosen.
	/// </summary>
	internal DeployPage mParent; 
	
	public UILabel Turnlabel;
	public GameObject RewardObj;
	public UILabel LevelBonusLabel;
	public UILabel TurnBonusLabel;
	public UIPanel mapPanel;
	public UIGrid mapRoot;
	public GameObject mapCellObjPrefab;
	public UIGrid teammatesGrid;
	/// <summary>
	/// Indexes 0 to 3 take the player's team and the last index takes the support unit, so the list
	/// needs at least four entries.
	/// </summary>
	public List<UnitsCard> teammatesList;
	
	/// <summary>
	/// Cell pool that is reused across Setup calls; entries past the current map's cell count are
	/// hidden rather than destroyed.
	/// </summary>
	private List<MapCellObject> mapCellObjList = new List<MapCellObject>();
	
	public override void OnOpen(string[] param)
	{
		// Scrolls the map back to its origin and re-lays the grid each time the page opens, so a
		// preview never opens scrolled where the last one was left.
		mapPanel.transform.localPosition = Vector3.zero;
		mapPanel.clipOffset = Vector2.zero;
		
		mapRoot.Reposition();
		
		base.OnOpen(param);
	}
	
	/// <summary>
	/// The section selects the quest group, the stage is 1-based, and diff indexes the bonus
	/// threshold lists.
	/// </summary>
	public void Setup(DeployPage parent, int section, int stage, int diff)
	{
		mParent = parent;
		
		QuestObject[] questObj = QuestObject.GetQuestObjects(section);
		// A stage past the end of the group returns at once, which leaves the cells and labels
		// from the previous preview in place.
		if(questObj == null || questObj.Length < stage)
		{
			return;
		}
		QuestObject theQuestObj = questObj[stage -1];
		
		
		// Cells are stored column by column, with index = x * height + y, so a line length of
		// height makes each grid line one x column. For example, with height 5 the cell (2,3) is
		// index 13.
		mapRoot.maxPerLine = theQuestObj.height;
		int cell_obj_cnt = theQuestObj.height * theQuestObj.width;
		// The pool only grows here, so after a large map every later, smaller map fits without new
		// instantiation.
		while(mapCellObjList.Count < cell_obj_cnt)
		{
			GameObject new_cell_obj =  (GameObject) GameObject.Instantiate(mapCellObjPrefab);
			new_cell_obj.transform.parent = mapRoot.transform;
			new_cell_obj.transform.localPosition = Vector3.zero;
			new_cell_obj.transform.localRotation = Quaternion.identity;
			new_cell_obj.transform.localScale = Vector3.one;
			
			mapCellObjList.Add(new_cell_obj.GetComponent<MapCellObject>());
		}
		
		for(int idx = 0; idx < cell_obj_cnt; idx++)
		{
			mapCellObjList[idx].Reset();
			mapCellObjList[idx].height = theQuestObj.map[idx];
			mapCellObjList[idx].transform.localPosition = Vector3.zero;
			mapCellObjList[idx].transform.localRotation = Quaternion.identity;
			mapCellObjList[idx].transform.localScale = Vector3.one;
			// Any map_element value above 49 makes the terrain cell blocking.
			mapCellObjList[idx].isBlock = theQuestObj.map_element[idx] > 49;
			mapCellObjList[idx].charaID = 0;
		}
		
		for(int idx = cell_obj_cnt; idx < mapCellObjList.Count; idx++)
		{
			mapCellObjList[idx].height = 0;
			mapCellObjList[idx].gameObject.SetActive(false);
		}

		foreach(QuestObject.PropSlot it in theQuestObj.map_decors)
		{
			// Decorations with block 1 add blocking on top of the terrain; other decorations leave
			// the cell's flag unchanged.
			if(it.block == 1)
				mapCellObjList[it.x * theQuestObj.height + it.y].isBlock = true;
			
		}
		
		foreach(QuestObject.UnitSlot it in theQuestObj.enemys)
		{
			mapCellObjList[it.x * theQuestObj.height + it.y].charaID = it.id;
			mapCellObjList[it.x * theQuestObj.height + it.y].isEnemy = true;

			//contact size
			UnitDataObject unitData = ClientData.GetUnitData(it.id);
			// A unit of size 3 or more covers the 3x3 square around its slot. The eight neighbours
			// get isEnemy with charaID 0, so they count as occupied without drawing a second unit.
			// For example, with height 8, an enemy at (4,4) is index 36 and its square runs from
			// index 27 to index 45.
			if(unitData!=null && unitData.size>=3){

				for(int xxx=-1; xxx<=1; xxx++){
					for(int yyy=-1; yyy<=1; yyy++){

						if(xxx==yyy && xxx==0) continue;

						// The index is computed before the bounds test but is used only once the
						// test passes.
						int idx_form = ((it.x + xxx) * theQuestObj.height + (it.y + yyy));

						// Cells of the square that fall outside the map are skipped, and the
						// rest of the square is still tried.
						if(it.x + xxx < 0 || it.x + xxx >= theQuestObj.width || it.y + yyy < 0 || it.y + yyy >= theQuestObj.height){
							Debug.LogError("Mis-placed 3x3 unit!");
							continue;
						}
						mapCellObjList[idx_form].isEnemy = true;
						mapCellObjList[idx_form].charaID = 0;
					}
				}
			}
		}
		
		// Each -1 slot gets the next negative placeholder, so three such slots become -1, -2 and
		// -3 in list order. The -2 friend slot always becomes -5. A positive id places a fixed
		// ally and clears isEnemy on that cell.
		int charaPlaceholderID = 1;
		bool hasAlly = false;
		bool hasFriend = false;
		foreach(QuestObject.UnitSlot it in theQuestObj.allies)
		{
			if(it.id == -2)
			{
				mapCellObjList[it.x*theQuestObj.height + it.y].charaID = -5;
				hasFriend = true;
			}
			else if(it.id == -1)
			{
				mapCellObjList[it.x*theQuestObj.height + it.y].charaID = -charaPlaceholderID;
				charaPlaceholderID++;
				hasAlly = true;
			}
			else if(it.id > 0)
			{
				mapCellObjList[it.x*theQuestObj.height + it.y].charaID = it.id;
				mapCellObjList[it.x*theQuestObj.height + it.y].isEnemy = false;
			}
			else
			{
				Debug.LogWarning("ally.id:"+it.id + " ????");
			}
		}
		// Create runs only after every flag and id is set, because each cell is built from those
		// values.
		for(int idx = 0; idx < cell_obj_cnt; idx++)
		{
			mapCellObjList[idx].Create();
		}

		Turnlabel.text = theQuestObj.MaxTurn.ToString();
		
		List<int> thres = theQuestObj.levelBonusThres;
		// A bonus shows only when its list has an entry for diff and that entry is positive. With
		// thresholds [0, 10, 20], diff 1 shows 10, while diff 0 and diff 3 hide the label.
		bool isLevelRewardOpen = thres != null && diff < thres.Count && thres[diff] > 0;
		if(isLevelRewardOpen)
		{	
			LevelBonusLabel.text = string.Format( Caption.Get("LevelBonusCondition_QC"), thres[diff] );
		}
		LevelBonusLabel.gameObject.SetActive(isLevelRewardOpen);
		
		thres = theQuestObj.turnBonusThres;
		bool isTurnRewardOpen = thres != null && diff < thres.Count && thres[diff] > 0;
		if(isTurnRewardOpen)
		{
			TurnBonusLabel.text = string.Format( Caption.Get("Turns_QC"), thres[diff] ) + Caption.Get("WipeEnemyInTurns_QC");
		}
		TurnBonusLabel.gameObject.SetActive(isTurnRewardOpen);
		
		// The reward container is visible if either bonus is.
		RewardObj.SetActive(isLevelRewardOpen || isTurnRewardOpen);
		
		List<int> teamList = ClientData.instance.UserData.GetTeamList(-1);
		
		// Team cards appear only when the stage has at least one -1 ally slot. Slots beyond the
		// team's size are hidden.
		for(int idx = 0; idx <= 3; idx++)
		{
			teammatesList[idx].gameObject.SetActive(idx < teamList.Count && hasAlly);
			
			if(idx < teamList.Count && hasAlly)
			{
				teammatesList[idx].Setup(teamList[idx], UnitCardType.fulldetail, false, false, string.Empty, null, null);
				teammatesList[idx].OpenIdentitySprite(teamList[idx] == ClientData.instance.UserData.GetLeader().id, "leader");
			}
		}
		
		int sup_id;
		string sup_uid;
		// Fills in the support unit id and the owner's uid chosen on the parent page.
		mParent.GetAllyID(out sup_id, out sup_uid);
		
		int idx_supportTeammate = teammatesList.Count - 1;
		if(teammatesList[idx_supportTeammate] != null)
		{
			// The support card shows only with a non-negative id, a non-empty uid and a -2 friend
			// slot in the stage.
			teammatesList[idx_supportTeammate].gameObject.SetActive(sup_id > -1 && !string.IsNullOrEmpty(sup_uid) && hasFriend);
			
			if(sup_id > -1 && !string.IsNullOrEmpty(sup_uid) && hasFriend)
			{
				// List.Find returns null when no cached avatar matches, and that null is passed on
				// to Setup and ResetName.
				AvatarObject supportAvatar = ClientData.instance.friendAvatarCache.Find(x => x.UID.Equals(sup_uid));
				
				teammatesList[idx_supportTeammate].Setup(sup_id, UnitCardType.fulldetail, false, false, sup_uid, supportAvatar, null);
				teammatesList[idx_supportTeammate].ResetName(supportAvatar);
	            teammatesList[idx_supportTeammate].OpenIdentitySprite(true, "friend");
			}
		}
	}
		
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
}
