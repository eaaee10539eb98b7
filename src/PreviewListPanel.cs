using UnityEngine;

/// <summary>
/// A scrolling list of the preview tools and editors: its entries are copies of the item prefab,
/// each with a label, in the grid inside the scroll view.
/// </summary>
public class PreviewListPanel : MonoBehaviour {
	public UIScrollView scrollView;
	public UIGrid grid;
	public GameObject itemPrefab;

	public virtual void clearList() {
		foreach (Transform t in grid.GetChildList()) {
			t.parent = null;
			Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// A new entry named name, showing text.
	/// </summary>
	protected GameObject AddItem(string name, string text) {
		GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab);
		go.name = name;
		go.SetActive(true);
		go.GetComponentInChildren<UILabel>().text = text;
		return go;
	}

	protected void Reposition() {
		grid.Reposition();
	}
}
