/*
 * Drives the knight guild dungeon lobby page. It lists each current dungeon zone with boss HP and
 * reward countdown, and opens side panels for damage ranking, reward stock, reward queues and
 * reward logs. It also runs team editing and stage entry. On open, GetPicData loads zone banners
 * into a static texture cache, from the network or from files under persistentDataPath. GetData
 * waits on the static isBannerDownloadDone flag before fetching dungeon data, so setUp can assign
 * banners from the cache. Each panel builds rows by cloning a template object into a UIGrid,
 * tracks the clones in a list, and destroys them when the panel closes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class KnightDungeonPage : UIFramePage
{
	public UILabel RemainNumLabel;
	public GameObject InfoSprite;
	public UIGrid InfoGrid;
	public GameObject DamageRankPage;
	public GameObject DamageBasicObj;
	public UIGrid DamageGrid;
	public GameObject dungeonObj;
	public GameObject RewardBasicObj;
	public GameObject RewardPage;
	public UIGrid RewardGrid;
	public GameObject RewardQueuePage;
	public GameObject RewardQueueObj;
	public UIGrid RewardQueueGrid;
	public GameObject RewardRecordPage;
	public UIGrid RewardRecordGrid;
	public GameObject RewardRecordObj;
	public GameObject teamListPage;
	public GameObject teamListRightPage;
	public QuestKnightInfoPage questInfoPage;
	public GameObject basicPage;
	/// <summary>
	/// Design-table ID that clickQuestInfoPage looks up to fill the quest info panel.
	/// </summary>
	public int stageId;
	/// <summary>
	/// Dungeon identifier that enterStage sends to EnterDungeon.
	/// </summary>
	public string dungeonUID;

	public UILabel rightZoneNameLabel;
	public UILabel DPLabel;
	/// <summary>
	/// Tracks whether the quest info panel is showing, so clickQuestInfoPage can toggle it; setUp
	/// and OpenTeamList reset it to false.
	/// </summary>
	bool bOpenQuestInfo = false;
	public DraggingUnitCard draggingUnitCard;

	public GameObject DungeonPage;
	public UILabel DungeonInfoMsg_1;
	public UILabel DungeonInfoMsg_2;
    public UILabel DungeonInfoMsg_3;

    public ShareKnightTeamListPage shareKnightTeamListPage;
    public SelectKnightListPage UnitListPage;

    public WebViewPage fullVerWebView;
    /// <summary>
    /// Set by SelectTeammate before going to the unit picker, so the next setUp reopens the team
    /// list instead of rebuilding the zone list.
    /// </summary>
    bool editTeam = false;

	/// <summary>
	/// Zone rows built by setUp; OnClose and reSetData destroy them and clear the list.
	/// </summary>
	List<GameObject> SectionLists = new List<GameObject>();
	List<GameObject> DamageList = new List<GameObject>();
	List<GameObject> RewardQueueList = new List<GameObject>();
	List<GameObject> RewardRecordList = new List<GameObject>();

	/// <summary>
	/// Static, so loaded banner textures are shared by every instance of the page and outlive it;
	/// keyed by the quest_pic URL string and only added to here.
	/// </summary>
	static Dictionary<string, UnityEngine.Texture2D> images = new Dictionary<string, UnityEngine.Texture2D>();
	string cacheDir;
	string cacheWWW;
	/// <summary>
	/// Static flag that GetPicData clears on start and sets at the end; GetData polls it so zones
	/// are never built before the banner pass finishes.
	/// </summary>
	static bool isBannerDownloadDone = false;
	
	void Awake(){
		if(images == null){
			images = new Dictionary<string, Texture2D> ();
		}
		// cacheDir is used for File calls, and cacheWWW is the same folder as a file URL so WWW
		// can read cached banners.
		cacheDir = Application.persistentDataPath+"/basebanner/";
		cacheWWW = "file:///"+Application.persistentDataPath+"/basebanner/";
		if (!Directory.Exists (cacheDir)) {
			Directory.CreateDirectory(cacheDir);	
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	/// <summary>
	/// Both coroutines start in the same frame, but GetData waits until GetPicData sets
	/// isBannerDownloadDone.
	/// </summary>
	public override void OnOpen(string[] param)
	{
		fullVerWebView = BaseLobbyMode.instance.GetHomePageWebView();
		BaseLobbyMode.instance.TriggerTutorial("Tut/knights_activity");

		StartCoroutine("GetPicData");
		StartCoroutine("GetData");
		base.OnOpen(param);
	}
	
	public override void OnClose()
	{
		// Have to close quest knight page
		BaseLobbyMode.instance.CloseQuestKnightInfoPage();
		
		// Rows are hidden before Destroy because Destroy only takes effect at the end of the
		// frame; hiding removes them from view at once.
		foreach(GameObject obj in SectionLists)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		SectionLists.Clear();
		
		base.OnClose();
	}
	
	/// <summary>
	/// Rebuilds the zone list from ClientData after GetData succeeds. It assumes SectionLists was
	/// emptied first, since it appends new rows without removing any.
	/// </summary>
	void setUp(){
		// come from edit team list
		if(editTeam){
			OpenTeamList();
			editTeam = false;
			return;
		}
		
		// clean right zone
		rightZoneNameLabel.text = string.Empty;
		
		DungeonPage.SetActive(false);
		basicPage.SetActive(true);
		teamListPage.SetActive(false);
		teamListRightPage.SetActive(false);
		bOpenQuestInfo = false;

		DPLabel.text = string.Format(Caption.Get("KnightDungeonTodayTime"), ClientData.instance.UserData.DP);

		// Zones with no matching design row are skipped and get no UI row.
		foreach(GuildDungeonData dun in ClientData.instance.guildDungeon.GetAllGuildDungeonData())
		{
			GuildDungeonDesignData dunDesign = ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(dun.dungeonID);
			
			if(dunDesign != null){
				GameObject infoBasic = Instantiate(dungeonObj) as GameObject;
				UIKnightDungeonZoneInfo zoneInfo = infoBasic.GetComponent<UIKnightDungeonZoneInfo>();
				Texture2D storeTexture = null;

				// PVE_type 2 zones show HP as "hp/Boss_hp" text with no slider and no countdown,
				// and carry their room in extraRoomId.
				if(dunDesign.PVE_type == 2){
					zoneInfo.progressNum.text = dun.hp.ToString() + "/" + dunDesign.Boss_hp.ToString();
					zoneInfo.timeLable.text = string.Empty;
					zoneInfo.rewardLable.text = string.Empty;
					zoneInfo.extraRoomId = dun.room;
					zoneInfo.ZoneTypeLabel.text = Caption.Get("KnightZoneExtraTimes");
					zoneInfo.progressSlider.gameObject.SetActive(false);
				}
				else{
					zoneInfo.progressNum.text = dun.hp.ToString();

					// Builds the reward deadline by adding extraRewardLimit seconds to the epoch
					// shifted by nine hours. For example, 3600 gives 10:00 on the epoch day, which
					// is then compared with the approximate server time.
					DateTime nowTime = new DateTime(1970, 1, 1, 0, 0, 0);
					nowTime = nowTime.AddHours(9);  // UTC+9 for JST
					nowTime = nowTime.AddSeconds(dun.extraRewardLimit);
					TimeSpan forCounter = nowTime.Subtract(ClientData.GetApproxServerTime(true));
					
					// A deadline in the past makes every TimeSpan component zero or negative, so
					// any negative part hides both labels.
					if (forCounter.Days < 0 ||forCounter.Hours < 0 || forCounter.Minutes < 0 || forCounter.Seconds < 0) {
						zoneInfo.timeLable.text = string.Empty;
						zoneInfo.rewardLable.text = string.Empty;
					}
					else {
						//x days x hours till the reward bomb

						string newLabel = string.Empty;
						// Zero components are left out. For example, 1 day, 0 hours and 30 minutes
						// renders as "1"+Days+"30"+Minutes, and seconds are never shown.
						if (forCounter.Days > 0) {
							newLabel = newLabel + forCounter.Days.ToString() + Caption.Get("Days");
						}
						if(forCounter.Hours > 0) {
							newLabel = newLabel + forCounter.Hours.ToString() + Caption.Get("Hours");
						}
						if(forCounter.Minutes > 0) {
							newLabel = newLabel + forCounter.Minutes.ToString() + Caption.Get("Minutes");
						}

						zoneInfo.timeLable.text = string.Format(Caption.Get("KnightDungeonRewardTimeLabel_1"), newLabel);
						zoneInfo.rewardLable.text = string.Format(Caption.Get("KnightDungeonRewardTimeLabel_2"), Caption.Get("Item_"+dunDesign.item_speed));
					}

					zoneInfo.normalMode.SetActive(true);
					zoneInfo.extraMode.SetActive(false);
					zoneInfo.ZoneTypeLabel.text = Caption.Get("KnightZoneBossHp");
					zoneInfo.extraRoomId = 0;
					zoneInfo.progressSlider.gameObject.SetActive(true);
					// Slider fraction is current HP over boss max; for example, 250 of 1000 gives
					// 0.25.
					zoneInfo.progressSlider.value = (float)dun.hp /(float)dunDesign.Boss_hp;
				}

				// With a room assigned, this overrides the mode toggles set above: normalMode
				// shows when the zone is available, extraMode when it is not. With room 0, the
				// earlier settings stay.
				if (dun.room > 0) {  // client now has a quest floor
					zoneInfo.normalMode.SetActive(dun.available);
					zoneInfo.extraMode.SetActive(!dun.available);
				}

				zoneInfo.bOpen = dun.available;
				zoneInfo.zoneId = dun.dungeonID;
				zoneInfo.zoneUID = dun.uuid;
				zoneInfo.nameLabel.text = Caption.Get(dunDesign.PVE_quest_name);

				Texture2D tex;
				// Banners come only from the images cache. A zone whose picture failed to load or
				// has no quest_pic gets its bigPic hidden.
				if (dunDesign.quest_pic != null && dunDesign.quest_pic != string.Empty) {
					if (images.TryGetValue (dunDesign.quest_pic, out tex)) {
						storeTexture = tex;
					}
				}

				// Replace the banner
				if (zoneInfo.bigPic != null && storeTexture != null) {
					zoneInfo.bigPic.gameObject.SetActive (true);
					zoneInfo.bigPic.mainTexture = storeTexture;
				} else if (zoneInfo.bigPic != null) {
					zoneInfo.bigPic.gameObject.SetActive (false);
				}
				SectionLists.Add(infoBasic);
				// Rows are parented under InfoGrid and scale is reset to one after reparenting,
				// before Reposition lays them out.
				infoBasic.transform.parent = InfoGrid.transform;

				infoBasic.SetActive(true);
				infoBasic.transform.localScale = Vector3.one;
			}
		}

		InfoGrid.Reposition();
	}

	/// <summary>
	/// Loads a banner for every design-table zone with a quest_pic, one at a time. Each URL is
	/// skipped when it is already in the static cache, so a URL shared by two zones is fetched and
	/// added only once.
	/// </summary>
	IEnumerator GetPicData(){
		isBannerDownloadDone = false;
		int[] allId = ClientData.instance.guildDungeonDesignTable.GetAllIDs ();
		for (int i = 0; i < allId.Length; ++i) {

			GuildDungeonDesignData currentZone = ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(allId[i]);
			if (currentZone == null || string.IsNullOrEmpty(currentZone.quest_pic)) {
				continue;
			}
			
			if(images == null){
				images = new Dictionary<string, Texture2D> ();
			}
			bool needSave = true;
			
			Texture2D tex;
			if (!images.TryGetValue (currentZone.quest_pic, out tex)) {
				WWW downloader;
				// The cache file name is the decimal text of quest_pic.GetHashCode(). A file that
				// already exists is read through a file URL and not written again.
				if(File.Exists(cacheDir+currentZone.quest_pic.GetHashCode().ToString()))
				{
					downloader = new WWW(cacheWWW+currentZone.quest_pic.GetHashCode().ToString());
					needSave = false;
				}
				else
				{
					downloader = new WWW(currentZone.quest_pic);
				}
						
				yield return downloader;
				// Failed downloads are only logged and not cached, so the zone shows no banner and
				// the URL is tried again on the next open.
				if (downloader.error == null) {
					tex = downloader.texture;
					images.Add (currentZone.quest_pic, tex);
					
					if(needSave){
						// save ban pic
						BinaryWriter writer =  new BinaryWriter(File.OpenWrite(cacheDir+currentZone.quest_pic.GetHashCode().ToString()));
						writer.Write(downloader.bytes);
						writer.Flush();
						writer.Close();	
					}
				} else {
					Debug.LogWarning("Download Quest Img Failed! URL = " + currentZone.quest_pic);
				}
			}
		}

		// Set even when some downloads failed, so GetData never waits forever on a bad URL.
		isBannerDownloadDone = true;
	}
		
	public void OpenDamageRankPage(){
		ButtonSFX.ins.Open();
		StartCoroutine("NetDamageRankPage");
	}

	/// <summary>
	/// Steps the GuildDungeon request iterator by hand and re-yields each Current so Unity can wait
	/// on it. The panel only opens when the response reports IsDone, and the connecting overlay
	/// closes either way.
	/// </summary>
	IEnumerator NetDamageRankPage(){
		BaseLobbyMode.instance.OpenConnectingPage();

		KnightGuildDungeonResponseObject responseObject = new KnightGuildDungeonResponseObject();
		IEnumerator iter = ClientData.instance.guildDungeon.GetGuildDungeonDamageRank(responseObject);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}

		if(responseObject.IsDone){
			SetDamageRankPage();
		}

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Does nothing unless the home page web view exists and the announcement URL map has a
	/// KnightRankingURL entry.
	/// </summary>
	public void OpenKnightWebView(){
		ButtonSFX.ins.Open();
		if(fullVerWebView == null)
			return;
		if (ClientData.instance.webAnnoURLs == null) {
			return;
		}
		if (!ClientData.instance.webAnnoURLs.ContainsKey ("KnightRankingURL")) {
			return;
		}
		fullVerWebView.OpenActivityDetail (ClientData.instance.webAnnoURLs["KnightRankingURL"], null);
	}

	/// <summary>
	/// Bars are scaled against the first entry's damage, which is taken as the top value. For
	/// example, 2000 first and 500 third gives a third bar of 0.25.
	/// </summary>
	void SetDamageRankPage(){
		DamageRankPage.SetActive(true);

		GameObject lastObj = null;
		DungeonDamageRankData[] ddrdArray = ClientData.instance.guildDungeon.GetDungeonDamageRankDataList();

		if(ddrdArray != null && ddrdArray.Length > 0){
			float max = ddrdArray[0].damage;
			for(int i = 0; i < ddrdArray.Length; ++i){

				GameObject dungeonDamageObj = Instantiate(DamageBasicObj) as GameObject;
				UIKnightDungeonDamageInfo dunDamageInfo = dungeonDamageObj.GetComponent<UIKnightDungeonDamageInfo>();
				dunDamageInfo.damageBar.value = ddrdArray[i].damage / max;
				dunDamageInfo.rankNumLabel.text = (i + 1).ToString();

				// Without an avatar the card is set up with an empty UID and no avatar, so only
				// the leader head is shown.
				if(ddrdArray[i].avatar != null){
					dunDamageInfo.unitCard.Setup( ddrdArray[i].leader
					                             , UnitCardType.onlyhead
					                             , false
					                             , true
					                             , ddrdArray[i].avatar.UID
					                             , ddrdArray[i].avatar
					                             , null);
				}
				else{
					dunDamageInfo.unitCard.Setup( ddrdArray[i].leader
					                             , UnitCardType.onlyhead
					                             , false
					                             , true
					                             , string.Empty
					                             , null
					                             , null);
				}


				dunDamageInfo.damageNumLabel.text = ddrdArray[i].damage.ToString();
				dunDamageInfo.playerNameLabel.text = ddrdArray[i].name;
				// Default label is "Zone" plus the ID. It is replaced by the quest name only when
				// the ID matches a currently listed dungeon that has design data.
				dunDamageInfo.nameLabel.text = Caption.Get("Zone") + ddrdArray[i].dungeonID.ToString();

				foreach(GuildDungeonData dun in ClientData.instance.guildDungeon.GetAllGuildDungeonData())
				{
					GuildDungeonDesignData dunDesign = ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(dun.dungeonID);
					if(dunDesign != null && ddrdArray[i].dungeonID == dunDesign.id){
						dunDamageInfo.nameLabel.text = Caption.Get(dunDesign.PVE_quest_name);
					}
				}

				dungeonDamageObj.transform.parent = DamageGrid.transform;
				dungeonDamageObj.transform.localScale = Vector3.one;
				DamageList.Add(dungeonDamageObj);
				
				dungeonDamageObj.SetActive(true);
				
				lastObj = dungeonDamageObj;
			}
			
			DamageGrid.Reposition();
		}
	}

	public void OpenRewardRecordPage(){
		ButtonSFX.ins.Open();
		StartCoroutine("NetRewardRecordPage");
	}

	/// <summary>
	/// Same pattern as NetDamageRankPage, using the booty log request and SetRewardRecordPage.
	/// </summary>
	IEnumerator NetRewardRecordPage(){
		BaseLobbyMode.instance.OpenConnectingPage();
		
		KnightGuildDungeonResponseObject responseObject = new KnightGuildDungeonResponseObject();
		IEnumerator iter = ClientData.instance.guildDungeon.GetGuildBootyLogs(responseObject);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
		
		if(responseObject.IsDone){
			SetRewardRecordPage();
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	void SetRewardRecordPage(){
		RewardRecordPage.SetActive(true);
		
		GameObject lastObj = null;
		BootyLog[] bootyLogArray = ClientData.instance.guildDungeon.GetBootyLogData();
		if (bootyLogArray != null) {
			for (int i = 0; i < bootyLogArray.Length; ++i) {

				
				GameObject recordObj = Instantiate (RewardRecordObj) as GameObject;
				UIKnightRecObj uiKnightRecObj = recordObj.GetComponent<UIKnightRecObj> ();
				// Clones with no UIKnightRecObj are neither parented nor tracked, so
				// CloseRewardRecordPage never destroys them.
				if (uiKnightRecObj != null) {

//					Date
					DateTime nowTime = new DateTime(1970, 1, 1, 9, 0, 0);
					// Log time is seconds added to the epoch shifted by nine hours. The string is
					// built from raw fields without zero padding, so 12:05 reads "12:5".
					DateTime dateTime = nowTime.AddSeconds(bootyLogArray[i].time);
//					Date End

					uiKnightRecObj.Setup (bootyLogArray[i].name
					                      , Caption.Get ("P_Skill_Component_effectRate_3")
					                      + ClientData.instance.GetAnyName(bootyLogArray[i].type, bootyLogArray[i].item)
					                      + "  x" + bootyLogArray [i].itemCount
					                      , dateTime.Year+"/"+dateTime.Month+"/"+dateTime.Day+"  "+dateTime.Hour+":"+dateTime.Minute);

					recordObj.transform.parent = RewardRecordGrid.transform;
					recordObj.transform.localScale = Vector3.one;
					RewardRecordList.Add (recordObj);
					
					recordObj.SetActive (true);
					
					lastObj = recordObj;
				}
			}
			
			RewardRecordGrid.Reposition ();
		}
	}

	/// <summary>
	/// Uses booty queue data already held in ClientData with no network call. The rank shown is
	/// position in the array plus one.
	/// </summary>
	public void OpenRewardQueuePage(string itemType, int itemId){
		ButtonSFX.ins.Open();
		RewardQueuePage.SetActive(true);

		GameObject lastObj = null;
		RegisterBootyData[] rbdArray = ClientData.instance.guildDungeon.GetRegisterBootyData(itemType, itemId);

		if(rbdArray != null){
			for(int i = 0; i < rbdArray.Length; ++i){
				
				GameObject rewardObj = Instantiate(RewardQueueObj) as GameObject;
				UIKnightDungeonRewardQueue rqObj = rewardObj.GetComponent<UIKnightDungeonRewardQueue>();
				rqObj.rankNumLabel.text = (i + 1).ToString();

				if(rbdArray[i].avatar != null){
					rqObj.unitCard.Setup(rbdArray[i].leader
					                     , UnitCardType.onlyhead
					                     , false
					                     , true
					                     , rbdArray[i].avatar.UID
					                     , rbdArray[i].avatar
					                     , null);
				}
				else{
					rqObj.unitCard.Setup( rbdArray[i].leader
					                     , UnitCardType.onlyhead
					                     , false
					                     , true
					                     , string.Empty
					                     ,null
					                     ,null);
				}


				rqObj.playerNameLabel.text = rbdArray[i].name;

				rewardObj.transform.parent = RewardQueueGrid.transform;
				rewardObj.transform.localScale = Vector3.one;
				RewardQueueList.Add(rewardObj);
				
				rewardObj.SetActive(true);
				
				lastObj = rewardObj;
			}
			
			RewardQueueGrid.Reposition();
		}
	}

	public void OpenRewardPage(){
		ButtonSFX.ins.Open();
		StartCoroutine("NetRewardPage");
	}

	IEnumerator NetRewardPage(){
		BaseLobbyMode.instance.OpenConnectingPage();
		
		KnightGuildDungeonResponseObject responseObject = new KnightGuildDungeonResponseObject();
		IEnumerator iter = ClientData.instance.guildDungeon.GetGuildBootyNumData(responseObject);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
		
		if(responseObject.IsDone){
			SetRewardPage();
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Builds one block per design-table zone, not just the listed dungeons. Each block has five
	/// reward slots fed from the item_reward and type_reward columns, so uiKnightReward.rewardObjs
	/// needs at least five entries.
	/// </summary>
	void SetRewardPage(){
		RewardPage.SetActive(true);

		GameObject lastObj = null;
		int[] dungeonIDArray = ClientData.instance.guildDungeonDesignTable.GetAllIDs();
		
		for(int dungeonIDIdex = 0; dungeonIDIdex < dungeonIDArray.Length; ++dungeonIDIdex){
			GameObject rewardObj = Instantiate(RewardBasicObj) as GameObject;
			rewardObj.SetActive(true);
			rewardObj.transform.parent = RewardGrid.transform;
			rewardObj.transform.localScale = Vector3.one;
			UIKnightDungeonRewards uiKnightReward = rewardObj.GetComponent<UIKnightDungeonRewards>();
			
			GuildDungeonDesignData gdd_design = ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(dungeonIDArray[dungeonIDIdex]);
			uiKnightReward.titleLabel.text = Caption.Get(gdd_design.PVE_quest_name);

			int[] rewardItemIDArray = new int[5]{gdd_design.item_reward_1, gdd_design.item_reward_2, gdd_design.item_reward_3, gdd_design.item_reward_4, gdd_design.item_reward_5};
			string[] rewardItemTypeArray = new string[5]{gdd_design.type_reward_1, gdd_design.type_reward_2, gdd_design.type_reward_3, gdd_design.type_reward_4, gdd_design.type_reward_5};
			
			for(int i = 0; i < 5; ++i){
				UIKnightDungeonRewardInfo uiRewardInfo = uiKnightReward.rewardObjs[i].GetComponent<UIKnightDungeonRewardInfo>();
				uiRewardInfo.zoneId = dungeonIDArray[dungeonIDIdex];
				uiRewardInfo.itemIndex = i;
				uiRewardInfo.itemType = rewardItemTypeArray[i];
				uiRewardInfo.itemId = rewardItemIDArray[i];
				// Remaining stock comes from GetBootyNum, which uses the counts fetched by
				// GetGuildBootyNumData in NetRewardPage.
				uiRewardInfo.numLabel.text = Caption.Get("ResidueNum") + ClientData.instance.guildDungeon.GetBootyNum(rewardItemTypeArray[i], rewardItemIDArray[i]).ToString();

				// All four card kinds are hidden first, so only the one matching the type is shown
				// below.
				uiRewardInfo.itemCard.gameObject.SetActive(false);
				uiRewardInfo.skillCard.gameObject.SetActive(false);
				uiRewardInfo.unitCard.gameObject.SetActive(false);
				uiRewardInfo.weaponCard.gameObject.SetActive(false);

				// An ID of 0 marks an empty slot and hides it. "skill" and "item" must match
				// exactly, "unit" and "weapon" match in any case, and any other type hides the
				// slot.
				if(rewardItemIDArray[i] != 0){					
					uiRewardInfo.gameObject.SetActive(true);

					if(rewardItemTypeArray[i] == "skill"){
						uiRewardInfo.skillCard.gameObject.SetActive(true);
						uiRewardInfo.skillCard.Setup(rewardItemIDArray[i], StuffCardType.OnlyIcon, false);
					}
					else if(rewardItemTypeArray[i] == "item"){
						uiRewardInfo.itemCard.gameObject.SetActive(true);
						uiRewardInfo.itemCard.Setup(rewardItemIDArray[i], StuffCardType.OnlyIcon);
					}
					else if(rewardItemTypeArray[i].ToLower() == "unit"){
						uiRewardInfo.unitCard.gameObject.SetActive(true);
						uiRewardInfo.unitCard.Setup(rewardItemIDArray[i], UnitCardType.onlyhead, false, false, string.Empty, null, null);
					}
					else if(rewardItemTypeArray[i].ToLower() == "weapon")
					{
						uiRewardInfo.weaponCard.gameObject.SetActive(true);
						uiRewardInfo.weaponCard.SetUpById(rewardItemIDArray[i], WeaponCardType.store);
					}
					else{
						uiRewardInfo.gameObject.SetActive(false);
					}
				}
				else{
					uiRewardInfo.gameObject.SetActive(false);
				}
			}
			
			// Blocks after the first anchor to the previous block's rewardGrid, so they stack. The
			// first block has its anchor off and sits at the local origin.
			UIAnchor anchor = rewardObj.GetComponent<UIAnchor>();
			if(lastObj != null){
				UIKnightDungeonRewards lastUIRewardObj = lastObj.GetComponent<UIKnightDungeonRewards>();
				anchor.container = lastUIRewardObj.rewardGrid.gameObject;
				anchor.enabled = true;
			}
			else{
				anchor.enabled = false;
				rewardObj.transform.localPosition = Vector3.zero;
			}
			
			rewardObj.transform.localScale = Vector3.one;
			// Reward blocks go into DamageList, the list CloseRewardPage destroys.
			DamageList.Add(rewardObj);
			
			lastObj = rewardObj;
		}
		
		RewardGrid.Reposition();
	}

	/// <summary>
	/// Copies the selected tab's team index into knightGVETeamCurrent before refreshing cards, so
	/// GoStage and enterStage later use the team the user sees.
	/// </summary>
	public void OpenTeamList(){
		ButtonSFX.ins.Open();
		bOpenQuestInfo = false;
		basicPage.SetActive(false);
		DungeonPage.SetActive(false);
		teamListPage.SetActive(true);
		teamListRightPage.SetActive(true);

		shareKnightTeamListPage = teamListPage.GetComponent<ShareKnightTeamListPage>();

		SecondTabSwitcher secondTabSwitcher = GetComponent<SecondTabSwitcher>();
		ClientData.instance.UserData.knightGVETeamCurrent = secondTabSwitcher.GetTeamIdx();

		shareKnightTeamListPage.SetTeammateUsgae(true);

		shareKnightTeamListPage.RefreshCards(ClientData.instance.UserData.knightGVETeamCurrent);
	}

	public void CloseTeamList(){
		ButtonSFX.ins.Open();
		basicPage.SetActive(true);
		teamListPage.SetActive(false);
		teamListRightPage.SetActive(false);
		BaseLobbyMode.instance.CloseQuestKnightInfoPage();
		Debug.Log("close");
	}

	public void CloseDamageRankPage(){
		ButtonSFX.ins.Open();
		DamageRankPage.SetActive(false);

		foreach(GameObject obj in DamageList)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		DamageList.Clear();
	}

	public void CloseRewardRecordPage(){
		ButtonSFX.ins.Open();
		RewardRecordPage.SetActive(false);

		foreach(GameObject obj in RewardRecordList)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		RewardRecordList.Clear();
	}

	public void CloseRewardQueuePage(){
		ButtonSFX.ins.Open();
		RewardQueuePage.SetActive(false);

		foreach(GameObject obj in RewardQueueList)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		RewardQueueList.Clear();
	}

	public void CloseRewardPage(){
		ButtonSFX.ins.Open();
		RewardPage.SetActive(false);
		
		foreach(GameObject obj in DamageList)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		DamageList.Clear();
	}
	
	// reset all data after win a battle
	public void reSetData(){
		foreach(GameObject obj in SectionLists)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
		
		SectionLists.Clear();
		
		StartCoroutine("GetData");
	}

	IEnumerator GetData()
	{
		// The connecting overlay stays up through the banner wait and the data request, and closes
		// whether or not the request succeeds.
		BaseLobbyMode.instance.OpenConnectingPage();

		while(!isBannerDownloadDone){
			yield return null;
		}

		KnightGuildDungeonResponseObject responseObject = new KnightGuildDungeonResponseObject();
		IEnumerator iter = ClientData.instance.guildDungeon.GetGuildDungeonData(responseObject);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}

		if(responseObject.IsDone){
			setUp();
		}

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	public void GoStage(){
		ButtonSFX.ins.Click();

		List<int> submitTeam = ClientData.instance.UserData.GetKnightGVETeamList(ClientData.instance.UserData.knightGVETeamCurrent);

		// Entry needs a non-empty team whose first slot holds a value of 0 or more; otherwise a
		// message is shown.
		if (submitTeam.Count > 0 && submitTeam[0] > -1)
        {
            StartCoroutine("enterStage");
        }
        else
        {
			BaseLobbyMode.instance.OpenMsg(Caption.Get("KnightDungeonMsg"), Caption.Get("TeamSizeCanNotBeZero"), null);
        }


	}

	/// <summary>
	/// Commits the knight team data before the enter request, so the server uses the current team.
	/// ErrorCode 0 switches to the stage scene; any other code shows the response message.
	/// </summary>
	IEnumerator enterStage(){
		BaseLobbyMode.instance.OpenConnectingPage();

		IEnumerator iter2 = BaseLobbyMode.instance.CommitKnightGVETeamDataBackground(false);
		while (iter2.MoveNext())
		{
			yield return iter2.Current;
		}

		KnightGuildDungeonResponseObject responseObject = new KnightGuildDungeonResponseObject();
		IEnumerator iter = ClientData.instance.guildDungeon.EnterDungeon(responseObject, dungeonUID, ClientData.instance.UserData.knightGVETeamCurrent);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}

		if(responseObject.IsDone){
			if(responseObject.ErrorCode == 0){
				Debug.Log("in stage");
				InitPrefab.GoStageScene();
				BaseLobbyMode.instance.GoHomePage();
			}
			else{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("KnightDungeonMsg"), responseObject.ToMessage, null);
			}
		}

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// Toggles between the team list and the quest info panel for stageId. The flag flips after
	/// either branch runs.
	/// </summary>
	public void clickQuestInfoPage(){
		ButtonSFX.ins.Click();
		if (false == bOpenQuestInfo)
        {
            teamListPage.SetActive(false);
			GuildDungeonDesignData dunDesign = ClientData.instance.guildDungeonDesignTable.GetGuildDungeonDesignData(stageId);

			questInfoPage.Setup(dunDesign.PVE_quest_id, dunDesign.PVE_stage_id, 0);

			BaseLobbyMode.instance.OpenQuestKnightInfoPage();
        }
        else
        {
            teamListPage.SetActive(true);

			BaseLobbyMode.instance.CloseQuestKnightInfoPage();
        }

		bOpenQuestInfo = !bOpenQuestInfo;
	}

	public void OpenDungeonInfo(){
		ButtonSFX.ins.Open();
		DungeonPage.SetActive(true);
		
		// Message texts are filled from the const design table and item name lookups at open time,
		// so table changes show up on the next open.
		DungeonInfoMsg_1.text = string.Format(Caption.Get("KnightDungeonMsgContent_1"), ClientData.instance.constDesignTable.GetConstValue(36), ClientData.instance.constDesignTable.GetConstValue(50), ClientData.instance.constDesignTable.GetConstValue(23));
		DungeonInfoMsg_2.text = string.Format(Caption.Get("KnightDungeonMsgContent_2"), ClientData.instance.GetAnyName("item", 25), ClientData.instance.GetAnyName("item", 25), ClientData.instance.GetAnyName("item", 25));
		DungeonInfoMsg_3.text = string.Format(Caption.Get("KnightDungeonMsgContent_3"));
	}
	
	public void CloseDungeonInfo(){
		ButtonSFX.ins.Open();
		DungeonPage.SetActive(false);
	}

    /// <summary>
    /// Rejects a null target or missing unit list page with a logged error. Otherwise it sets
    /// editTeam so this page reopens on its team list, points the picker's back button at this
    /// page, and passes the slot index from shareKnightTeamListPage, which OpenTeamList assigns.
    /// </summary>
    public void SelectTeammate(UnitsCard target)
    {
        if (target == null || UnitListPage == null)
        {
            Debug.LogError("WTF?!!! target : " + target + ", SelectUnit : " + UnitListPage);
            return;
        }
		editTeam = true;
        UnitListPage.backButton.SetGoURL("/knightdungeonpage/");
		UnitListPage.SetSwitchTarget(target.unitID, shareKnightTeamListPage.GetTeammateIdx(target) , EditKnightTeamPage.editMode.GVE);
    }
}
