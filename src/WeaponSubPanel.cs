using UnityEngine;

/// <summary>
/// The panel of a weapon's information, shown while its card is held down.
/// </summary>
public class WeaponSubPanel : MonoBehaviour {
}
