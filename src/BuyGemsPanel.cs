using UnityEngine;

/// <summary>
/// The panel of the billing's own gem purchase (GameBiller.Purchase).
/// </summary>
public class BuyGemsPanel : MonoBehaviour {
}
