using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grid that shows a long list through a few pooled items: its owner fills the first items for
/// the first indices; as the scroll view around it moves on, the grid gives each item the index
/// it now stands for through onDragChangeItem, which returns false past the end of the data
/// (the item is then hidden).
/// </summary>
public class UIRecycleGrid : UIGrid {
	public delegate bool OnDragChangeItem(int index, UIRecycleScrollViewItem item);

	public OnDragChangeItem onDragChangeItem;
	private int allItemCount;
	private int firstIndex;

	/// <summary>
	/// How many data entries the list has; setting it starts the items at index 0 again.
	/// </summary>
	public int AllItemCount {
		get { return allItemCount; }
		set { allItemCount = value; firstIndex = 0; }
	}

	/// <summary>
	/// The pooled items in their order, the hidden ones too when includeInactive.
	/// </summary>
	public List<UIRecycleScrollViewItem> GetChildList(bool includeInactive = false) {
		List<UIRecycleScrollViewItem> list = new List<UIRecycleScrollViewItem>();
		foreach (Transform t in transform) {
			if (includeInactive || t.gameObject.activeSelf) {
				UIRecycleScrollViewItem item = t.GetComponent<UIRecycleScrollViewItem>();
				if (item == null) {
					item = t.gameObject.AddComponent<UIRecycleScrollViewItem>();
				}
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// Follows the scroll view: with the scroll bar at v, the items start at the line
	/// v * (lines - pooled lines), rounded.
	/// </summary>
	void LateUpdate() {
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(transform.parent);
		UIScrollBar bar = view == null ? null : view.movement == UIScrollView.Movement.Horizontal ? view.horizontalScrollBar : view.verticalScrollBar;
		List<UIRecycleScrollViewItem> items = GetChildList(true);
		if (bar == null || onDragChangeItem == null || items.Count == 0) {
			return;
		}
		int perLine = maxPerLine > 0 ? maxPerLine : 1;
		int lines = (allItemCount + perLine - 1) / perLine;
		int pooledLines = (items.Count + perLine - 1) / perLine;
		int first = Mathf.RoundToInt(bar.value * Mathf.Max(0, lines - pooledLines)) * perLine;
		if (first == firstIndex) {
			return;
		}
		firstIndex = first;
		for (int i = 0; i < items.Count; i++) {
			if (!onDragChangeItem(first + i, items[i])) {
				items[i].gameObject.SetActive(false);
			}
		}
		Reposition();
	}
}
