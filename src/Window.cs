using UnityEngine;

/// <summary>
/// A small window with a title, a message and a progress bar; a progress below 0 hides the bar.
/// </summary>
public class Window : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel messageLabel;
	public UISlider progressBar;

	public void Open(bool animate) {
		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	public void Title(string text) {
		titleLabel.text = text;
	}

	public void Message(string text, float progress) {
		messageLabel.text = text;
		progressBar.gameObject.SetActive(progress >= 0f);
		if (progress >= 0f) {
			progressBar.value = progress;
		}
	}
}
