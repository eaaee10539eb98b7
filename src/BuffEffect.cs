using UnityEngine;

/// <summary>
/// The effect shown on a unit while it has a buff: the effect object, put on the unit.
/// </summary>
public class BuffEffect {
	public BuffFX BuffFX;

	public BuffEffect(GameObject fx, Transform unit) {
		fx.transform.parent = unit;
		fx.transform.localPosition = Vector3.zero;
		BuffFX = fx.GetComponent<BuffFX>();
		if (BuffFX == null) {
			BuffFX = fx.AddComponent<BuffFX>();
		}
	}
}
