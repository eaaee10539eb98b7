using UnityEngine;

/// <summary>
/// The Stage scene's panel that offers to befriend the player whose unit was borrowed.
/// </summary>
public class AddFriendPanel : MonoBehaviour {
}
