/// <summary>
/// The quest page: a page of tabs, each tab a QuestSectionPage listing the chapters of one kind.
/// </summary>
public class QuestPanel : TabPage {
	/// <summary>
	/// The kinds of chapters, one a tab.
	/// </summary>
	public enum QuestTab {
		MAIN,
		BRANCH,
		IRREGULAR,
		GAIDEN,
		GUILD,
	}
}
