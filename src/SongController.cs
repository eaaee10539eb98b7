using UnityEngine;

/// <summary>
/// The marker over a unit that is a stage's goal; it is switched off when the unit falls, and
/// cutscenes hide it.
/// </summary>
public class SongController : MonoBehaviour {
}
