using UnityEngine;

/// <summary>
/// Stands in for the Unit of a unit's copy in a cutscene: it takes the animation's callbacks
/// (hits, steps, sounds) so they do nothing.
/// </summary>
public class FakeUnit : MonoBehaviour {
	public void WhoopCallback() { }
	public void HitCallback() { }
	public void StepCallback() { }
	public void LandingCallback() { }
	public void JumpCallback() { }
	public void CastCallback() { }
}
