/*
 * Shows a stage preview that is filled from the knight GVE team. It uses the same pooled,
 * column-by-column map grid and the same bonus labels as the deploy-time preview. It has no parent
 * page, no friend slot and no 3x3 enemies, and it shows up to six team cards. Setup reads the
 * stage, fills the cells, marks blockers, enemies and allies, builds each cell, and then fills the
 * labels and cards. OnOpen resets the map's scroll and layout before the base page opens.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestKnightInfoPage : UIFramePage {
	public UILabel Turnlabel;
	public GameObject RewardObj;
	public UILabel LevelBonusLabel;
	public UILabel TurnBonusLabel;
	public UIPanel mapPanel;
	public UIGrid mapRoot;
	public GameObject mapCellObjPrefab;
	public UIGrid teammatesGrid;
	public List<UnitsCard> teammatesList;
	
	private List<MapCellObject> mapCellObjList = new List<MapCellObject>();
	
	public override void OnOpen(string[] param)
	{
		mapPanel.transform.localPosition = Vector3.zero;
		mapPanel.clipOffset = Vector2.zero;
		
		mapRoot.Reposition();
		
		base.OnOpen(param);
	}
	
	/// <summary>
	/// The stage is 1-based and diff indexes the bonus threshold lists; a stage past the end of the
	/// group returns without changing anything.
	/// </summary>
	public void Setup(int section, int stage, int diff)
	{
		QuestObject[] questObj = QuestObject.GetQuestObjects(section);
		if(questObj == null || questObj.Length < stage)
		{
			return;
		}
		QuestObject theQuestObj = questObj[stage -1];
		
		
		// Cell index = x * height + y, so each grid line holds one x column; with height 6, the
		// cell (1,2) is index 8.
		mapRoot.maxPerLine = theQuestObj.height;
		int cell_obj_cnt = theQuestObj.height * theQuestObj.width;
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
			mapCellObjList[idx].height = theQuestObj.map[idx];
			mapCellObjList[idx].transform.localPosition = Vector3.zero;
			mapCellObjList[idx].transform.localRotation = Quaternion.identity;
			mapCellObjList[idx].transform.localScale = Vector3.one;
			mapCellObjList[idx].isBlock = theQuestObj.map_element[idx] > 49;
			mapCellObjList[idx].charaID = 0;
			// Cells are reactivated here because a smaller earlier map may have hidden them in the
			// loop below.
			mapCellObjList[idx].gameObject.SetActive(true);
		}
		
		// Pool entries beyond this map's cell count are hidden and their height is zeroed.
		for(int idx = cell_obj_cnt; idx < mapCellObjList.Count; idx++)
		{
			mapCellObjList[idx].height = 0;
			mapCellObjList[idx].gameObject.SetActive(false);
		}

		foreach(QuestObject.PropSlot it in theQuestObj.map_decors)
		{
			if(it.block == 1)
				mapCellObjList[it.x * theQuestObj.height + it.y].isBlock = true;
			
		}
		
		// Every enemy takes one cell here, whatever its unit size.
		foreach(QuestObject.UnitSlot it in theQuestObj.enemys)
		{
			mapCellObjList[it.x * theQuestObj.height + it.y].charaID = it.id;
			mapCellObjList[it.x * theQuestObj.height + it.y].isEnemy = true;
		}
		
		// Each -1 slot takes the next negative placeholder (-1, -2, ...). A positive id places a
		// fixed ally and clears isEnemy. Any other id, -2 included, only logs a warning.
		int charaPlaceholderID = 1;
		bool hasAlly = false;
		foreach(QuestObject.UnitSlot it in theQuestObj.allies)
		{
			if(it.id == -1)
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
		for(int idx = 0; idx < cell_obj_cnt; idx++)
		{
			// Builds each cell only after all its flags and ids are set.
			mapCellObjList[idx].Create();
		}


		Turnlabel.text = theQuestObj.MaxTurn.ToString();
		
		List<int> thres = theQuestObj.levelBonusThres;
		// A bonus shows only if its list has a positive entry at index diff. For example,
		// thresholds [5] with diff 1 hide the label.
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
		
		RewardObj.SetActive(isLevelRewardOpen || isTurnRewardOpen);
		
		// The knight GVE team list feeds the cards in place of the normal team.
		List<int> knightGveList = ClientData.instance.UserData.GetKnightGVETeamList(-1);
		
		// Six slots are filled here, so teammatesList needs at least six entries. The cards show
		// only when the stage has a -1 ally slot.
		for(int idx = 0; idx <= 5; idx++)
		{
			teammatesList[idx].gameObject.SetActive(idx < knightGveList.Count && hasAlly);
			
			if(idx < knightGveList.Count && hasAlly)
			{
				teammatesList[idx].Setup(knightGveList[idx], UnitCardType.fulldetail, false, false, string.Empty, null, null);
				teammatesList[idx].OpenIdentitySprite(knightGveList[idx] == ClientData.instance.UserData.GetLeader().id, "leader");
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
