/*
 * Card for a quest area or, when isUnitCard is set, for a unit-linked section. Assigning SectionID
 * reruns Start. Start looks up the area, resolves the target page from the button URL if none is
 * set, and fills the captions and map. It then shows either a completion percentage or the unit's
 * head, element, borders and a marker for unfinished quests. Update recomputes the time-left label
 * every frame, and EnterSection passes the section ID to the target page.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestSectionCard : MonoBehaviour
{
	public QuestStagePage TargetPage;
	public UIFramePage theParent;
	public ButtonController myButton;
	
	public UILabel NameLabel;
	public UILabel InfoLabel;
	public UITexture MapTexture;
	public UILabel ProgressLabel;
	
	public UILabel QuestCountLabel;
	public UISprite QuestSprite;
	
	public MyUnitSprite head;
	public UISprite ElementSprite;
	public UISprite BorderSprite;
	public UISprite ElemBorderSprite;
	
	[SerializeField] UILabel leftTimeLabel;
	
	/// <summary>
	/// Setting the ID redraws the card at once by calling Start directly.
	/// </summary>
	public int SectionID{
		get{
			return sectionID;
		}
		set{
			sectionID = value;
			Start();
		}
	}
	
	[SerializeField] int sectionID;
	public bool isUnitCard = false;
	
	[HideInInspector] public Texture2D mapTextureSource;
	
	void Start()
	{
		QuestGroupObject areaObj = QuestGroupObject.GetQuestArea(SectionID);
		if(areaObj != null)
		{
			if(myButton != null)
			{
				// A button without a location falls back to theParent.
				if(myButton.location == null)
					myButton.location = theParent;
				if(TargetPage == null && myButton != null)
				{
					UIFramePage page = UIFrameManager.GetPageFromURL(myButton.goURL);
					TargetPage = page.GetComponent<QuestStagePage>();
				}
			}
			if(NameLabel != null)
			{
				NameLabel.text = LanguageLoader.GetInstance().GetCaption(areaObj.name);
			}
			if(InfoLabel != null)
			{
				InfoLabel.text = LanguageLoader.GetInstance().GetCaption("QuestInfo_" + areaObj.name);
			}
			// The stored ID is rewritten with the area's groupId. Later calls such as EnterSection
			// use that value.
			sectionID = areaObj.groupId;
			if (MapTexture != null && mapTextureSource != null) {
				MapTexture.gameObject.SetActive(true);
				MapTexture.mainTexture = mapTextureSource;
			}else if (MapTexture != null) {
				MapTexture.gameObject.SetActive(false);
			}
			
			if(!isUnitCard)
			{
				ProgressLabel.text = string.Empty;	
				int percentage = 0;
				
				// The percentage stays 0 unless the area has completion rewards and the user's
				// questComplete has an entry for this section.
				if (areaObj.completionRewards.Count > 0)
				{
					if (ClientData.instance.UserData.questComplete != null)
					{
						if( ClientData.instance.UserData.questComplete.ContainsKey(SectionID.ToString()))
						{
							int count = 0;
							QuestObject[] quests = QuestObject.GetQuestObjects(SectionID);
							if (quests != null)
							{
							 	// Note: each quest may have several waves
								for(int i = 0; i < quests.Length; i ++)
									count += quests[i].levels.Count;
							}

							// Uses integer math: a first entry of 6 completed levels out of 8
							// total levels gives 6 * 100 / 8 = 75.
							percentage = ClientData.instance.UserData.questComplete[SectionID.ToString()][0]*100/count;
						}
					}
				
					if (!ProgressLabel.gameObject.activeInHierarchy)
						ProgressLabel.gameObject.SetActive(true);
				}
				
				ProgressLabel.text = percentage.ToString() + "%";
			}
			else
			{
				head.Setup(SectionID);
				UnitDataObject theUnitData = ClientData.GetUnitData(SectionID);
				if (theUnitData != null)
				{
					string sprName = UnitsCard.GetElementSpriteName(theUnitData.GetElement());
					if (!string.IsNullOrEmpty(sprName))
						ElementSprite.spriteName = sprName;
					ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(sprName));
					BorderSprite.spriteName = UnitsCard.GetUnitBorderName(theUnitData.rare);
					ElemBorderSprite.spriteName = UnitsCard.GetElemBorderName(theUnitData.rare);
				}
				QuestObject[] quests = QuestObject.GetQuestObjects(SectionID);
				// Here progress counts quests, not levels. With 5 quests and a stored progress of
				// 3, remainWaves is 2 and the marker sprite is shown.
				int totalWaves = quests == null ? 0 : quests.Length;

				Dictionary<string, int> questPairs = ClientData.instance.UserData.questProgress;
				int progressWaves = 0;
				if (questPairs != null)
				{
					if (questPairs.ContainsKey(SectionID.ToString()))
					{
						progressWaves = questPairs[SectionID.ToString()]; 
					}
				}
				int remainWaves = totalWaves - progressWaves;
				QuestCountLabel.gameObject.SetActive(false);
				QuestSprite.gameObject.SetActive(remainWaves > 0);
			}
		}
	}
	
	void Update()
	{
		ShowLeftTime();
	}
	
	void ShowLeftTime()
	{
		if (leftTimeLabel != null) {
			QuestGroupObject areaObj = QuestGroupObject.GetQuestArea(SectionID);
			string ltStr = Caption.Get("QuestLeftTime");
			
			// This sets the text only; the block below may overwrite it when the area has a valid
			// period.
			if (areaObj != null && !areaObj.IsQuestTimeOK()) {
				leftTimeLabel.text = Caption.Get("QuestLeftNoTime");
			}
			
			if (areaObj != null && areaObj.time != null && areaObj.time.IsValid()) {
				System.DateTime cTime = ClientData.GetApproxServerTime();
				System.DateTime eTime = areaObj.time.GetEndTime();
				
				if (cTime > eTime){
					leftTimeLabel.text = Caption.Get("QuestLeftNoTime");
				}
				else {
					// For all-day windows on fewer than 7 weekdays, the end becomes midnight after
					// the run of allowed days that follows today. For example, on a Tuesday with
					// days {1,2,3,4}, Wednesday and Thursday add 2, giving Friday 00:00. With all
					// 7 days allowed, the period's own end is kept.
					if (areaObj.time.hourBegin == 0 && areaObj.time.hourEnd == 24) { // weekday
						if (areaObj.time.weekdays.Count < 7) {
							var tweek = 0;
							var tday = (int)cTime.DayOfWeek;
							if (cTime.DayOfWeek == System.DayOfWeek.Saturday && 
								areaObj.time.weekdays.Contains(0)) {
								tweek += 1;
								tday = 0;
							}
							
							tday += 1;
							while (areaObj.time.weekdays.Contains(tday % 7)) {
								tweek += 1;
								tday++;
							}
							
							eTime = new System.DateTime(
								cTime.Year, cTime.Month, cTime.Day, 0, 0, 0).AddDays(tweek+1);
						}
					}else {
						// For windows shorter than a day, the end is today's hourEnd; with hourEnd
						// 18 the countdown runs to 18:00 today.
						eTime = new System.DateTime(cTime.Year, cTime.Month, cTime.Day,
												   0, 0, 0).AddHours(areaObj.time.hourEnd);
					}
					
					System.TimeSpan intervalTime = eTime - cTime; 
					// Spans over a year hide the label. Otherwise the caption is filled with days,
					// hours and minutes as arguments 0, 1 and 2.
					if (intervalTime.Days > 365) {
						leftTimeLabel.gameObject.SetActive(false);
						return;
					}
					
					leftTimeLabel.gameObject.SetActive(true);
					leftTimeLabel.text = string.Format(
						ltStr, intervalTime.Days, intervalTime.Hours, intervalTime.Minutes);
				}	
			}
			else {
				leftTimeLabel.gameObject.SetActive(false);
			}
		}
	}
	
	public void EnterSection()
	{
		TargetPage.SetSectionID(sectionID);
	}
}
