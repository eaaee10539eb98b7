using UnityEngine;

/// <summary>
/// The ring under a unit, coloured by its team.
/// </summary>
public class FXMarker : MonoBehaviour {
	public int Team;
}
