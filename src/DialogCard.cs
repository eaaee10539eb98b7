using UnityEngine;

/// <summary>
/// A line of the event editor's script list: a click shows the line in the preview and marks it
/// for editing.
/// </summary>
public class DialogCard : MonoBehaviour {
	public UILabel skillName;
	public int index;

	void OnClick() {
		EventEditor.instance.openDialog(index);
		EventEditor.instance.selectCurrectDIalog(index);
	}
}
