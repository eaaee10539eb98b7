using UnityEngine;

/// <summary>
/// The base of the unit cards: the id a card stands for when it offers to take the unit out of
/// its team slot in place of a unit.
/// </summary>
public class UnitCard : MonoBehaviour {
	public const int REMOVE_CARD_ID = -2;
}
