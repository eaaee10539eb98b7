/*
 * Editing tool for event scripts. It keeps the nodes of one event in dialogArr, serializes them to
 * a JSON array for the preview component em, and copies the selected node into the input fields.
 * newFile or openFiel must run first, because they create em and fill dialogArr; most editing
 * methods return early while em is null. Each change to the list's structure re-serializes it,
 * passes the text to em.updateList, rebuilds the cards and jumps em to the affected node.
 * lastIndex tracks the card last selected, and em.count - 1 marks the node that editMessage writes
 * back to.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using LitJson;
public class EventEditor : MonoBehaviour{
	static EventEditor _instance;
	/// <summary>
	/// Finds the scene's EventEditor on first access and caches it; the value stays null while no
	/// such component exists.
	/// </summary>
	public static EventEditor instance     {
        get        {
            if (_instance == null)            {
                _instance = GameObject.FindObjectOfType(typeof(EventEditor)) as EventEditor;
            }
            return _instance;
        }
    }
	private string eventID = "1_1b";
	public Camera Camera;
	public GameObject skillPanel;
	public GameObject dialogPanel;
	public UIInput InputSearch;
	public UIInput FileName;

	public UIInput faceid;
	public UIInput background;
	public UIPopupList musicList;
	public UIInput musicFilter;
	public UILabel musicLab;
	public UIToggle sound;
	public UIInput cg;

	public List<string> fileList;
	public EventMode2 em;
	public List<EventNode> dialogArr;

	public UIPopupList commandList;
	public UILabel commandLab;
	public UIPanel detailpanel;
	public UIPanel cmdpanel;

	public UIPopupList nameList;
	public UIInput newName;
	public UILabel selectName;
	/// <summary>
	/// Hooks the popup and filter changes to their handlers, then seeds the speaker list with the
	/// "null" entry that updateDialogList also puts first.
	/// </summary>
	void Start () {
		updateMusicList();
		EventDelegate.Add(musicList.onChange, onMusic);
		EventDelegate.Add(commandList.onChange, onCommand);
		EventDelegate.Add(nameList.onChange, onName);
		EventDelegate.Add(musicFilter.onChange, updateMusicList);
		nameList.Clear();
		_addNewName("null");
	}
	/// <summary>
	/// Rebuilds the music popup from the .mp3 files in the BGM folder, keeping names that contain
	/// the filter text anywhere; an empty filter keeps them all. "null" is added first, and
	/// editMessage treats it as no music. Example: filter "bat" keeps "battle01" from
	/// ".../BGM/battle01.mp3".
	/// </summary>
	void updateMusicList () {
		musicList.Clear();
		musicList.AddItem("null");
		string[] files = Directory.GetFiles(Application.dataPath + @"/Bundles/Resources/BGM", @"*.mp3");
		foreach (string file in files)         {
			// Splits on both separators, as a path may end with either.
			string[] arr = file.Split('\\', '/');
			string str = arr[arr.Length - 1];
			str = str.Replace(".mp3", string.Empty);
			if (musicFilter.value == string.Empty || str.IndexOf(musicFilter.value) > -1 )
			musicList.AddItem(str);
		}
	}
	void onMusic () {
		musicLab.text = UIPopupList.current.value;
	}
	/// <summary>
	/// Shows the picked speaker, and shows it on the preview's name label at once when a preview
	/// exists; the node itself only changes in editMessage.
	/// </summary>
	void onName () {
		selectName.text = UIPopupList.current.value;
		if (em != null)
		em.NameLabel.text = UIPopupList.current.value;
	}
	void onCommand () {
		commandLab.text = UIPopupList.current.value;
	}
	public void addNewName ()  {
		_addNewName(newName.value);
	}
	/// <summary>
	/// Adds a speaker name unless it is empty or already listed, so rebuilding from the nodes adds
	/// each name once.
	/// </summary>
	public void _addNewName (string _name) {
		if (_name != string.Empty)  {
			bool flag =  false;
			foreach (string str in nameList.items)  {
				if (str == _name) {
					flag = true;
					break;
				}
			}

			if (!flag)   nameList.AddItem(_name);
		}
	}
	public void removeNewName () {
		nameList.RemoveItem(nameList.value);
	}

	public void openDialog (int index) {
		em.jump(index);
	}

	int lastIndex;
	/// <summary>
	/// Colours the card at index red and the others white, remembers index in lastIndex, then loads
	/// that node's fields into the inputs. Empty music and command fields show the placeholders
	/// "music" and "command", which editMessage turns back into empty strings. The sound toggle is
	/// on for any non-empty sound value.
	/// </summary>
	public void selectCurrectDIalog (int index) {
		DialogListPanel panel = dialogPanel.GetComponent<DialogListPanel>();
		foreach (DialogCard card in panel.skillList)  {
			card.skillName.color = new Color(255, 255, 255);
		}
		panel.skillList[index].skillName.color = new Color(255, 0, 0);
		lastIndex = index;

		faceid.value = dialogArr[index].faceID.ToString();
		background.value = dialogArr[index].background;
		if (dialogArr[index].music == null || dialogArr[index].music == string.Empty)   musicLab.text = "music"; 	else   musicLab.text = dialogArr[index].music;
		if (dialogArr[index].command == null || dialogArr[index].command== string.Empty)   commandLab.text = "command"; 	else   commandLab.text = dialogArr[index].command;
		sound.value = dialogArr[index].sound != null && dialogArr[index].sound != string.Empty;
		if (dialogArr[index].name != null && dialogArr[index].name != string.Empty)   selectName.text = dialogArr[index].name; 	else selectName.text = "...";
		cg.value = dialogArr[index].cg;
	}

	/// <summary>
	/// Commits the inputs into the node at em.count - 1, in both dialogArr and em.EventQueue, so
	/// the saved data and the preview stay in step. dialogArr gets the text from em.fixText(),
	/// while EventQueue keeps the raw input. faceid must hold an integer, or Convert.ToInt32
	/// throws. The card label is then refreshed and em jumps back to lastIndex.
	/// </summary>
	public void editMessage () {
		if (em == null) return;
		string str = em.fixText();
		dialogArr[em.count - 1].message = str;
		em.EventQueue[em.count - 1].message = em.MessageInput.value;

		string _name = em.fixName();
		em.EventQueue[em.count - 1].name = dialogArr[em.count - 1].name = _name;

		em.EventQueue[em.count - 1].faceID = dialogArr[em.count - 1].faceID = Convert.ToInt32(faceid.value);
		em.EventQueue[em.count - 1].background = dialogArr[em.count - 1].background = background.value;
		// The placeholder labels "music" and "null" both mean no music and are stored as empty, so
		// getDialogStr leaves the field out.
		em.EventQueue[em.count - 1].music = dialogArr[em.count - 1].music = (musicLab.text == "music" || musicLab.text == "null") ? string.Empty : musicLab.text;
		// Sound is stored as "Block" when the toggle is on and as empty otherwise.
		em.EventQueue[em.count - 1].sound = dialogArr[em.count - 1].sound = (sound.value) ? "Block" : string.Empty;
		em.EventQueue[em.count - 1].cg = dialogArr[em.count - 1].cg = cg.value;
		em.EventQueue[em.count - 1].command = dialogArr[em.count - 1].command = (commandLab.text == "command" || commandLab.text == "null") ? string.Empty : commandLab.text;

		DialogListPanel panel = dialogPanel.GetComponent<DialogListPanel>();
		panel.skillList[em.count - 1].skillName.text = getDialogListName(em.EventQueue[em.count - 1]);

		em.jump(lastIndex);
	}


	/// <summary>
	/// editMessage runs first so that edits to the current node reach the file. The JSON is written
	/// as UTF-8 without a byte order mark to Bundles/Resources/Event/&lt;FileName&gt;.txt,
	/// replacing any file of that name.
	/// </summary>
	public void save () {
		editMessage();
		if (em == null) return;
		string str = getDialogStr();
			
        Encoding encUTF8woBOM = new UTF8Encoding(false);
        // 保存
        File.WriteAllText(Application.dataPath + @"/Bundles/Resources/Event/" + FileName.value + @".txt", str, encUTF8woBOM);
	}

	/// <summary>
	/// Stops the music, skips any running preview, creates a new preview and a list holding one
	/// placeholder node, then names the file "new file".
	/// </summary>
	public void newFile () {
		MusicManager.stop(0.0f);
		if (em && !em.IsClose)
		em.Skip();
		lastIndex = 0;
		GameObject obj = Instantiate(Resources.Load("UI/Prefab/EventMode2")) as GameObject;
		// Assigning transform.parent keeps the world transform, so the 0.7 scale is set relative
		// to the camera's parent before the object moves under the camera. The local position is
		// then set in camera space.
		obj.transform.parent = Camera.transform.parent;
		obj.transform.localScale = new Vector3(0.7f, 0.7f, 1);
		obj.transform.parent = Camera.transform;
		obj.transform.localPosition = new Vector3(0, -40, 0);
		em = obj.GetComponent<EventMode2>();
		dialogArr = new List<EventNode>();
		add();
		FileName.value = "new file";
	}

	/// <summary>
	/// Appends a node whose message is "message", passes the re-serialized list to the preview,
	/// rebuilds the cards and selects the new last node.
	/// </summary>
	public void add()	{
		if (em == null) return;
		EventNode node = new EventNode();
		node.message = "message";
		dialogArr.Add(node);

		string str = getDialogStr();
		em.updateList(str);
		updateDialogList();
		em.jump(dialogArr.Count - 1);
		selectCurrectDIalog(em.count - 1);
	}
	/// <summary>
	/// Removes the node at em.count - 1, re-serializes the list, and jumps to the node before
	/// lastIndex.
	/// </summary>
	public void remove()	{
		if (em == null) return;
		dialogArr.Remove(dialogArr[em.count - 1]);
		string str = getDialogStr();
		em.updateList(str);
		updateDialogList();
		em.jump(lastIndex - 1);
		selectCurrectDIalog(em.count - 1);
	}
	/// <summary>
	/// Swaps the selected node with the one above it and moves lastIndex along. Example: with
	/// lastIndex 2, nodes 2 and 1 swap and lastIndex becomes 1. At index 0 nothing happens.
	/// </summary>
	public void up() {
		if (em == null) return;
		if (lastIndex > 0) {
			MiscUtilities.Swap(dialogArr, lastIndex, lastIndex - 1);
			string str = getDialogStr();
			em.updateList(str);
			if (lastIndex > 0)
			lastIndex--;
			updateDialogList();
			em.jump(lastIndex);
		}
	}
	/// <summary>
	/// Mirror of up. Example: with lastIndex 1 in a list of 4, nodes 1 and 2 swap and lastIndex
	/// ends at 2; the last node never moves down.
	/// </summary>
	public void down() {
		if (em == null) return;
		if (lastIndex < dialogArr.Count - 1) {
			MiscUtilities.Swap(dialogArr, lastIndex + 1, lastIndex);
			string str = getDialogStr();
			em.updateList(str);
			if (lastIndex < dialogArr.Count - 1)
			lastIndex++;
			updateDialogList();
			em.jump(lastIndex);
		}
	}
	
	private static string escapeJson(string s) {
		StringBuilder sb = new StringBuilder();
		foreach (char c in s) {
			switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') sb.Append("\\u" + ((int)c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Builds the JSON array by hand and writes only non-empty fields (faceID only when it is not
	/// -1). String values are escaped so quotes, backslashes and line breaks stay valid JSON.
	/// </summary>
	public string getDialogStr() {
		string str = "[\n";
		foreach (EventNode node in dialogArr) {
			str += "{\n";
			if (node.name != null && node.name != string.Empty)
				str += "\"name\"" + ":" + "\"" + escapeJson(node.name) + "\"" + ",\n";
			if (node.message != null && node.message != string.Empty)
				str += "\"message\"" + ":" + "\"" + escapeJson(node.message) + "\"" + ",\n";
			if (node.faceID != -1)
				str += "\"faceID\"" + ":" + (node.faceID) + ",\n";
			if (node.command != null && node.command != string.Empty)
				str += "\"command\"" + ":" + "\"" + escapeJson(node.command) + "\"" + ",\n";
			if (node.param != null && node.param != string.Empty)
				str += "\"param\"" + ":" + "\"" + escapeJson(node.param) + "\"" + ",\n";

			if (node.music != null && node.music != string.Empty)
				str += "\"music\"" + ":" + "\"" + escapeJson(node.music) + "\"" + ",\n";
			if (node.sound != null && node.sound != string.Empty)
				str += "\"sound\"" + ":" + "\"" + escapeJson(node.sound) + "\"" + ",\n";
			if (node.background != null && node.background != string.Empty)
				str += "\"background\"" + ":" + "\"" + escapeJson(node.background) + "\"" + ",\n";
			if (node.preloadCG != null && node.preloadCG != string.Empty)
				str += "\"preloadCG\"" + ":" + "\"" + escapeJson(node.preloadCG) + "\"" + ",\n";
			if (node.cg != null && node.cg != string.Empty)
				str += "\"cg\"" + ":" + "\"" + escapeJson(node.cg) + "\"" + ",\n";

			// Cuts the ",\n" left by the node's last field. Example:
			// "{\n\"name\":\"A\",\n\"faceID\":3,\n" ends as "...\"faceID\":3" before "\n},\n" is
			// added.
			str = str.Substring(0, str.Length - 2);
			str += "\n";
			str += "},\n";
		}
		// Cuts the ",\n" after the last object, so the array ends with "}\n]".
		str = str.Substring(0, str.Length - 2);
		str += "\n]";
		return str;
	}

	/// <summary>
	/// Works like newFile, but loads the event through em.Load and maps the JSON onto dialogArr
	/// with LitJson. When Load returns null, the new preview stays but dialogArr and the cards keep
	/// their old contents.
	/// </summary>
	public void openFiel(string eventID) {
		MusicManager.stop(0.0f);
		if (em && !em.IsClose)
		em.Skip();
		FileName.value = eventID;

		GameObject obj = Instantiate(Resources.Load("UI/Prefab/EventMode2")) as GameObject;
		obj.transform.parent = Camera.transform.parent;
		obj.transform.localScale = new Vector3(0.7f, 0.7f, 1);
		obj.transform.parent = Camera.transform;
		obj.transform.localPosition = new Vector3(0, -40, 0);
		em = obj.GetComponent<EventMode2>();

		string _text = em.Load(eventID);
		if (_text == null) return;

		dialogArr = JsonMapper.ToObject<List<EventNode>>(_text);
		updateDialogList();
	}

	/// <summary>
	/// The card label is the speaker name, else the command, else "NEW".
	/// </summary>
	string getDialogListName(EventNode obj) {
		if (obj.name != null && obj.name != string.Empty)  return obj.name;
		if (obj.command != null && obj.command != string.Empty)  return obj.command;
		return "NEW";
	}
	/// <summary>
	/// Creates one card per node in order, so card indexes match dialogArr indexes. It then
	/// rebuilds the speaker popup from "null" plus each distinct name found in the nodes.
	/// </summary>
	void updateDialogList ()		{
		DialogListPanel panel = dialogPanel.GetComponent<DialogListPanel>();
		panel.clearList();
		int count = 0;
		foreach (EventNode node in dialogArr) {
			panel.createSkillChild(count, getDialogListName(node));
			count ++;
		}
		panel.scrollView.ResetPosition();
		panel.updateSkillList();
		nameList.Clear(); _addNewName("null");
		foreach (EventNode node in dialogArr) {
			if (node.name != null && node.name != string.Empty)
			_addNewName(node.name);
		}
	}

	/// <summary>
	/// Lists event files whose names start with the search text. With fewer than two characters,
	/// nothing is rebuilt and the old list stays. Example: "1_" matches "1_1b" but not "21_1".
	/// </summary>
	public void onSearchChange()    {
		if (InputSearch.value.Length < 2)  return;
		fileList = new List<string>();
		FileList panel = skillPanel.GetComponent<FileList>();
		panel.clearList();
		string[] files = Directory.GetFiles(Application.dataPath + @"/Bundles/Resources/Event", @"*.txt");
		foreach (string file in files)     {
			string[] arr = file.Split('\\', '/');
			string str = arr[arr.Length - 1];
			str = str.Replace(@".txt", string.Empty);
			fileList.Add(str);
		}
		List<string> _tempList = new List<string>(); 
		_tempList = fileList.FindAll(s => s.IndexOf(InputSearch.value) == 0);
		foreach (string str in _tempList)  panel.createSkillChild(str);
			
		panel.scrollView.ResetPosition();
		panel.updateSkillList();
	}
}
