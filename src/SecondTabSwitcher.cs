using UnityEngine;

/// <summary>
/// The second row of tabs inside a page.
/// </summary>
public class SecondTabSwitcher : MonoBehaviour {
}
