using UnityEngine;

/// <summary>
/// A skill effect that reports when it hits its cell: HitTime seconds after it appears. It carries
/// the caster, the cell and the unit it was aimed at.
/// </summary>
public class FXCallback : MonoBehaviour {
	public float HitTime = 0.3f;
	public bool IsHit;
	public Unit Caster { get; set; }
	public Unit Target { get; set; }
	public Grid TargetGrid { get; set; }
	private float age;

	void Update() {
		age += Time.deltaTime;
		if (age >= HitTime) {
			IsHit = true;
		}
	}
}
