/// <summary>
/// The event editor's list of event files found by the search; a click on one opens it.
/// </summary>
public class FileList : PreviewListPanel {
	public void createSkillChild(string fileName) {
		UIEventListener.Get(AddItem(fileName, fileName)).onClick = delegate {
			EventEditor.instance.openFiel(fileName);
		};
	}

	public void updateSkillList() {
		Reposition();
	}
}
