using System.Collections.Generic;

/// <summary>
/// The event editor's list of the open script's lines, one DialogCard a line ("Dialog_" and its
/// index), in the script's order.
/// </summary>
public class DialogListPanel : PreviewListPanel {
	public List<DialogCard> skillList = new List<DialogCard>();

	public override void clearList() {
		base.clearList();
		skillList.Clear();
	}

	public void createSkillChild(int index, string text) {
		DialogCard card = AddItem("Dialog_" + index, text).GetComponent<DialogCard>();
		card.index = index;
		skillList.Add(card);
	}

	public void updateSkillList() {
		Reposition();
	}
}
