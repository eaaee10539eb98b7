using UnityEngine;

/// <summary>
/// Behaves as a UnitsCard; its empty Start and Update hide the base class versions.
/// </summary>
public class DraggingUnitCard : UnitsCard {

    public DraggingUnitCard()
    {
    }

	// Use this for initialization
	new void Start () {
		
	}
	
	// Update is called once per frame
	new void Update () {
		
	}
}
