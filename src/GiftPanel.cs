using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The gift panel; it keeps the units waiting to be received and how many of each.
/// </summary>
public class GiftPanel : MonoBehaviour {
	public List<int> unitQueue;
	public Dictionary<int, int> limitCount;
}
