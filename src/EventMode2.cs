using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The event player: an event's script (Event/{id}.txt, a list of EventNode) and the line it
/// shows, its speaker's name and its message. The event editor previews the script on it and
/// edits the line shown there.
/// </summary>
public class EventMode2 : MonoBehaviour {
	public UILabel NameLabel;
	public UIInput MessageInput;
	public List<EventNode> EventQueue = new List<EventNode>();
	/// <summary>
	/// The line shown, counting from 1.
	/// </summary>
	public int count;
	public bool IsClose;

	/// <summary>
	/// Reads the event's script and shows its first line; null when there is no such event.
	/// </summary>
	public string Load(string eventID) {
		string text = AssetManager.GetInstance().LoadTXT("Event/" + eventID + ".txt");
		if (string.IsNullOrEmpty(text)) {
			return null;
		}
		updateList(text);
		return text;
	}

	/// <summary>
	/// Takes the script anew and shows the line of the same place again (the first if none).
	/// </summary>
	public void updateList(string text) {
		EventQueue = JsonMapper.ToObject<List<EventNode>>(text);
		jump(count - 1);
	}

	/// <summary>
	/// Shows the line of that index (from 0), kept within the script.
	/// </summary>
	public void jump(int index) {
		count = Mathf.Clamp(index, 0, EventQueue.Count - 1) + 1;
		EventNode node = EventQueue[count - 1];
		NameLabel.text = node.name != null ? node.name : string.Empty;
		MessageInput.value = node.message;
	}

	/// <summary>
	/// The message as edited, written for the script: quotes, backslashes and line breaks escaped.
	/// </summary>
	public string fixText() {
		return MessageInput.value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");
	}

	/// <summary>
	/// The speaker's name as chosen; "null" is no name.
	/// </summary>
	public string fixName() {
		return NameLabel.text == "null" ? string.Empty : NameLabel.text;
	}

	/// <summary>
	/// A click on the player shows the next line; on the last it ends the event.
	/// </summary>
	void OnClick() {
		if (count < EventQueue.Count) {
			jump(count);
		} else {
			Skip();
		}
	}

	/// <summary>
	/// Ends the event at once.
	/// </summary>
	public void Skip() {
		IsClose = true;
		Destroy(gameObject);
	}
}
