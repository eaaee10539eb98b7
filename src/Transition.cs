using UnityEngine;
using System.Collections;

/// <summary>
/// The screen fade: a full-screen mask whose alpha runs to 0 (fade in) or 1 (fade out).
/// </summary>
public class Transition : MonoBehaviour {
	public UISprite Mask;

	/// <summary>
	/// instant sets the alpha at once; otherwise it runs over the seconds given.
	/// </summary>
	public void FadeIn(bool instant, float seconds = 0.5f) {
		Fade(0f, instant ? 0f : seconds);
	}

	public void FadeOut(bool instant, float seconds = 0.5f) {
		Fade(1f, instant ? 0f : seconds);
	}

	private void Fade(float to, float seconds) {
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(Run(Mask.alpha, to, seconds));
	}

	private IEnumerator Run(float from, float to, float seconds) {
		float start = Time.time;
		while (Time.time - start < seconds) {
			Mask.alpha = Mathf.Lerp(from, to, (Time.time - start) / seconds);
			yield return null;
		}
		Mask.alpha = to;
	}
}
