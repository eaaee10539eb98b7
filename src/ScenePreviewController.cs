using UnityEngine;
using System.Collections;

/// <summary>
/// The battle's controller in the StagePreview scene: the stage is played as in the battle, and its
/// quest is also read as the editor's (QuestPreviewObject), whose map the preview shows
/// (MapPreviewContainer) with the units' models on it.
/// </summary>
public class ScenePreviewController : SceneController {
	public new QuestPreviewObject quest;

	public static new ScenePreviewController GetInstance() {
		return SceneController.GetInstance() as ScenePreviewController;
	}

	/// <summary>
	/// The stage as the file holds it now (the editor may have written it), for the battle and
	/// for the editor.
	/// </summary>
	public new void LoadQuestObject(bool shouldContinue, string saveString) {
		QuestObject.ForceLoadQuests(QuestPassData.AreaID);
		QuestPreviewObject.ForceLoadQuests(QuestPassData.AreaID);
		base.LoadQuestObject(shouldContinue, saveString);
		quest = QuestPreviewObject.GetQuestObject(QuestPassData.StageID, QuestPassData.AreaID);
	}

	/// <summary>
	/// The preview's map, then the battle's; the units stand among the preview's tiles.
	/// </summary>
	public new void Setup() {
		MapPreviewContainer.GetInstance().Setup(quest);
		base.Setup();
		StandUnits();
	}

	/// <summary>
	/// The preview's map, then the battle as its save on this device holds it.
	/// </summary>
	public new void ContinueStage(string saveString) {
		MapPreviewContainer.GetInstance().Setup(quest);
		base.ContinueStage(saveString);
		StandUnits();
	}

	private void StandUnits() {
		foreach (Unit u in FieldUnits) {
			u.transform.parent = MapPreviewContainer.GetInstance().TileRoot;
		}
	}

	/// <summary>
	/// The battle begins with the player's input on.
	/// </summary>
	public new void StageStart() {
		base.StageStart();
		StageInputHandler.GetInstance().ChangeState<InitialState>();
	}

	/// <summary>
	/// The events before the battle begins.
	/// </summary>
	public IEnumerator CheckEvent() {
		return CheckEvent(0);
	}

	public Unit GetUnit(int x, int y) {
		return GetUnit(new Point(x, y));
	}
}
