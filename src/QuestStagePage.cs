using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stages of a chapter (the section its card sets): a card a stage that the chapter's progress
/// opens (those cleared in order and the next), named "chapter-stage", with a mark once passed; a
/// click readies the deploy page for that stage and goes there.
/// </summary>
public class QuestStagePage : UIFramePage {
	public UILabel titleLabel;
	public UIGrid stageGrid;
	public GameObject stageCardPrefab;
	public DeployPage deployPage;

	private int sectionID;
	private List<GameObject> stageCards = new List<GameObject>();

	/// <summary>
	/// The chapter whose stages the page lists when it opens.
	/// </summary>
	public void SetSectionID(int id) {
		sectionID = id;
	}

	public override void OnOpen(string[] param) {
		foreach (GameObject card in stageCards) {
			Destroy(card);
		}
		stageCards.Clear();
		QuestGroupObject area = QuestGroupObject.GetQuestArea(sectionID);
		titleLabel.text = area != null ? LanguageLoader.GetInstance().GetCaption(area.name) : string.Empty;
		UserDataObject user = ClientData.instance.UserData;
		int progress = 0;
		if (user.questProgress != null) {
			user.questProgress.TryGetValue(sectionID.ToString(), out progress);
		}
		QuestObject[] quests = QuestObject.GetQuestObjects(sectionID);
		for (int stage = 1; quests != null && stage <= quests.Length && stage <= progress + 1; stage++) {
			GameObject card = Instantiate(stageCardPrefab) as GameObject;
			card.name = sectionID + "-" + stage;
			stageGrid.AddChild(card.transform);
			card.SetActive(true);
			card.GetComponent<UILabel>().text = card.name;
			card.transform.Find("passedSprite").gameObject.SetActive(user.QuestPassed(sectionID, stage));
			int chosen = stage;
			UIEventListener.Get(card).onClick = delegate(GameObject go) { SelectStage(chosen); };
			stageCards.Add(card);
		}
		stageGrid.Reposition();
		base.OnOpen(param);
	}

	/// <summary>
	/// Readies the deploy page for that stage of the chapter (counting from 1) and goes there.
	/// </summary>
	public void SelectStage(int stage) {
		deployPage.SetStage(sectionID, stage, 0);
		UIFrameManager.CloseURL(URL);
		UIFrameManager.GoURL(deployPage.URL);
	}
}
