using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The developers' console: a line typed into its input runs the command registered under its
/// first word, with the line's words as its arguments; a command's error text and what the
/// commands print go to its log (and to the device's log).
/// </summary>
public class GmConsole : MonoBehaviour {
	/// <summary>
	/// A command: the line's words (the command's name first); an error text, or null when accepted.
	/// </summary>
	public delegate string Command(string[] param);

	public static GmConsole instance;
	public UIInput input;
	public UILabel logLabel;
	private Dictionary<string, Command> commands = new Dictionary<string, Command>();

	void Awake() {
		instance = this;
		new GM().RegisterGmCommand();
	}

	public void RegisterCommand(string name, Command command) {
		commands[name] = command;
	}

	/// <summary>
	/// The input's submit: runs the typed line and empties the input.
	/// </summary>
	public void OnSubmit() {
		string[] param = input.value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		input.value = string.Empty;
		if (param.Length == 0) {
			return;
		}
		PrintLog("> " + string.Join(" ", param), LogType.Log);
		Command command;
		if (!commands.TryGetValue(param[0], out command)) {
			PrintLog("Unknown command: " + param[0], LogType.Warning);
			return;
		}
		string error = command(param);
		if (error != null) {
			PrintLog(error, LogType.Error);
		}
	}

	public void PrintLog(string text, LogType type) {
		logLabel.text = string.IsNullOrEmpty(logLabel.text) ? text : logLabel.text + "\n" + text;
		if (type == LogType.Error) {
			Debug.LogError(text);
		}
		else if (type == LogType.Warning) {
			Debug.LogWarning(text);
		}
		else {
			Debug.Log(text);
		}
	}
}
