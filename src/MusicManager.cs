using UnityEngine;
using System.Collections;

/// <summary>
/// The background music: one looping track at a time, on an object kept across scenes.
/// </summary>
public class MusicManager : MonoBehaviour {
	private static MusicManager instance;
	private AudioSource source;

	private static MusicManager GetInstance() {
		if (instance == null) {
			GameObject go = new GameObject("MusicManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MusicManager>();
			instance.source = go.AddComponent<AudioSource>();
			instance.source.loop = true;
		}
		return instance;
	}

	/// <summary>
	/// Plays the track at that path after delay seconds, its volume rising over fadeIn seconds.
	/// </summary>
	public static void play(string path, float fadeIn, float delay) {
		MusicManager m = GetInstance();
		m.StopAllCoroutines();
		m.StartCoroutine(m.Play(AssetManager.GetInstance().LoadAudioClip(path), fadeIn, delay));
	}

	/// <summary>
	/// Fades the track out over that many seconds, then stops it.
	/// </summary>
	public static void stop(float fadeOut) {
		MusicManager m = GetInstance();
		m.StopAllCoroutines();
		m.StartCoroutine(m.Stop(fadeOut));
	}

	private IEnumerator Play(AudioClip clip, float fadeIn, float delay) {
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}
		source.Stop();
		source.clip = clip;
		source.volume = fadeIn > 0f ? 0f : 1f;
		source.Play();
		yield return StartCoroutine(Volume(1f, fadeIn));
	}

	private IEnumerator Stop(float fadeOut) {
		yield return StartCoroutine(Volume(0f, fadeOut));
		source.Stop();
	}

	private IEnumerator Volume(float to, float seconds) {
		float from = source.volume;
		float start = Time.time;
		while (Time.time - start < seconds) {
			source.volume = Mathf.Lerp(from, to, (Time.time - start) / seconds);
			yield return null;
		}
		source.volume = to;
	}
}
