using UnityEngine;

/// <summary>
/// One pooled object of a recycle grid, shown for whichever data index the grid gives it.
/// </summary>
public class UIRecycleScrollViewItem : MonoBehaviour {
}
