using UnityEngine;
using System.Collections;

/// <summary>
/// The lobby's root, on "____GameObject" of the scene "UISystemGen", kept across scenes once the
/// loading screen is done: the message and connecting dialogs, and the way back from a stage.
/// </summary>
public class BaseLobbyMode : MonoBehaviour {
	public static BaseLobbyMode instance;
	/// <summary>
	/// The lobby's downloads are done for this session.
	/// </summary>
	public static bool isPreloaded = false;

	public MessageBox MessageBox;
	public GameObject ConnectingPage;

	void Awake() {
		instance = this;
	}

	IEnumerator Start() {
		yield return Resources.UnloadUnusedAssets();
		// The loading screen waits for this before it lets the player click through.
		InitPrefab.WaitResUnload = false;
	}

	/// <summary>
	/// Back in the lobby after a stage.
	/// </summary>
	public static void Renew() {
		GlobalStates.CurrentMode = GlobalStates.Mode.LobbyMode;
	}

	public void OpenConnectingPage() {
		ConnectingPage.SetActive(true);
	}

	public void CloseConnectingPage() {
		ConnectingPage.SetActive(false);
	}

	public void OpenMsg(string title, string msg, MessageBox.Callback ok) {
		MessageBox.Show(title, msg, ok, false);
	}
}
