using UnityEngine;

/// <summary>
/// The battle's controller in the Stage scene: the quest being played and, when a saved stage
/// goes on, its save.
/// </summary>
public class SceneController : MonoBehaviour {
	private static SceneController instance;

	public QuestObject quest;
	public StageSaveData loadedStageSaveData;

	public static SceneController GetInstance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}
}
