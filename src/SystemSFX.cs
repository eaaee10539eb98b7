using UnityEngine;

/// <summary>
/// The shared player of system sounds: one object, kept across scenes, made on first use.
/// </summary>
public class SystemSFX : MonoBehaviour {
	private static SystemSFX instance;
	private AudioSource source;

	public static SystemSFX GetInstance() {
		if (instance == null) {
			GameObject go = new GameObject("SystemSFX");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<SystemSFX>();
			instance.source = go.AddComponent<AudioSource>();
		}
		return instance;
	}

	/// <summary>
	/// Plays the clip at that path once, over whatever is playing.
	/// </summary>
	public void Play(string path) {
		AudioClip clip = AssetManager.GetInstance().LoadAudioClip(path);
		if (clip != null) {
			source.PlayOneShot(clip);
		}
	}

	public void Play(AudioClip clip) {
		if (clip != null) {
			source.PlayOneShot(clip);
		}
	}

	/// <summary>
	/// Plays the clip from a unit's own sound source.
	/// </summary>
	public void Play(AudioSource from, AudioClip clip) {
		if (from != null && clip != null) {
			from.PlayOneShot(clip);
		}
	}
}
