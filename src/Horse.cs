using UnityEngine;

/// <summary>
/// A unit's mount, a child of the unit: its Animation plays the unit's moves along with it.
/// </summary>
public class Horse : MonoBehaviour {
}
