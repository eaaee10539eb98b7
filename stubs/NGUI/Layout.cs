// Stand-in for NGUI's layout helpers (a UI plug-in for Unity): UIGrid and UITable lay out their
// active children in cells; UIScrollView and UICenterOnChild keep their state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public bool cullUnseen;
    public OnReposition onReposition;
    public Comparison<Transform> onCustomSort;
    [NonSerialized] bool mReposition;

    public bool repositionNow { get { return mReposition; } set { if (value) { mReposition = true; enabled = true; } } }

    void Start() { Reposition(); }
    void Update() { if (mReposition) Reposition(); }

    /// <summary>The children to lay out: the active ones (all with hideInactive off), sorted as set.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform)
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }
    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index < list.Count ? list[index] : null;
    }
    public void AddChild(Transform t) { AddChild(t, true); }
    public void AddChild(Transform t, bool sort)
    {
        if (t == null) return;
        t.parent = transform;
        if (sort) Reposition();
    }

    /// <summary>Places each child in its cell: x along a line, y down the lines (or the reverse when vertical).</summary>
    [ContextMenu("Execute")]
    public virtual void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (Transform t in GetChildList())
        {
            Vector3 pos = t.localPosition;
            pos = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, pos.z)
                : new Vector3(cellWidth * y, -cellHeight * x, pos.z);
            t.localPosition = pos;
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
        if (onReposition != null) onReposition();
    }

    /// <summary>Hides what lies outside the panel's view; nothing is drawn here, so nothing is unseen.</summary>
    public void CullContent() { }
}

public class UITable : UIWidgetContainer
{
    public enum Direction { Down, Up }
    public int columns;
    public Direction direction = Direction.Down;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public bool sorting;
    public UIGrid.OnReposition onReposition;
    [NonSerialized] bool mReposition;
    void Update() { if (mReposition) Reposition(); }
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        if (sorting) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }
    public void Reposition()
    {
        mReposition = false;
        int i = 0;
        foreach (Transform t in GetChildList())
        {
            int col = columns > 0 ? i % columns : i, row = columns > 0 ? i / columns : 0;
            // Every cell here is a fixed 100 units plus padding, and no child is measured. NGUI's
            // UITable instead sizes each row and column from the bounds of its widgets.
            t.localPosition = new Vector3(col * (100f + padding.x), (direction == Direction.Down ? -1 : 1) * row * (100f + padding.y), 0);
            i++;
        }
        if (onReposition != null) onReposition();
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public UIScrollBar horizontalScrollBar;
    public UIScrollBar verticalScrollBar;

    public bool isDragging { get; private set; }

    /// <summary>Back to the start of the content.</summary>
    public void ResetPosition()
    {
        // Only the scroll bar values go back to zero here. In NGUI, ResetPosition also moves the
        // content back to its start.
        if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
        if (verticalScrollBar != null) verticalScrollBar.value = 0f;
    }
    /// <summary>
    /// The updateScrollbars argument is ignored, and only the scroll bar values are set. No content
    /// moves, whereas NGUI shifts the panel's clip region by the drag amount.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        if (horizontalScrollBar != null) horizontalScrollBar.value = x;
        if (verticalScrollBar != null) verticalScrollBar.value = y;
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);
    public OnCenterCallback onCenter;
}
