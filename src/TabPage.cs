using UnityEngine;

/// <summary>
/// A page of tabs: each tab is a lobby page by URL, shown where this page stands. Opening this
/// page opens the tab chosen last (tab A at first); closing it closes that tab.
/// </summary>
public class TabPage : UIFramePage {
	public string[] tabURLs;

	/// <summary>
	/// The row of tabs shows (a page shown in a tab may hide it).
	/// </summary>
	[HideInInspector]
	public bool showTab = true;
	private int currentTab;

	public override void OnOpen(string[] param) {
		OpenTab(currentTab);
		base.OnOpen(param);
	}

	public override void OnClose() {
		CloseTab();
		base.OnClose();
	}

	public void openTabA() { OpenTab(0); }
	public void openTabB() { OpenTab(1); }
	public void openTabC() { OpenTab(2); }

	private void OpenTab(int tab) {
		CloseTab();
		currentTab = tab;
		if (tab < tabURLs.Length) {
			UIFramePage page = UIFrameManager.GetPageFromURL(tabURLs[tab]);
			if (page != null) {
				page.positionURL = URL;
			}
			UIFrameManager.GoURL(tabURLs[tab]);
		}
	}

	private void CloseTab() {
		if (currentTab < tabURLs.Length) {
			UIFrameManager.CloseURL(tabURLs[currentTab]);
		}
	}
}
