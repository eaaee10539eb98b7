/// <summary>
/// The scroll view a recycle grid sits in: its scroll bar's value tells the grid how far the
/// list is scrolled.
/// </summary>
public class UIRecycleScrollView : UIScrollView {
}
