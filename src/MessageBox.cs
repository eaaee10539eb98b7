using UnityEngine;

/// <summary>
/// A message with an OK button and, when asked, a cancel button; each calls its callback and
/// closes the box.
/// </summary>
public class MessageBox : MonoBehaviour {
	public delegate void Callback(GameObject go);

	public UILabel titleLabel;
	public UILabel messageLabel;
	public GameObject okButton;
	public GameObject cancelButton;

	private Callback onOk;
	private Callback onCancel;

	void Awake() {
		UIEventListener.Get(okButton).onClick = OnOk;
		UIEventListener.Get(cancelButton).onClick = OnCancel;
		gameObject.SetActive(false);
	}

	public void Show(string title, string message, Callback ok, Callback cancel) {
		Open(title, message, ok, cancel, true);
	}

	/// <summary>
	/// withCancel false shows the OK button alone.
	/// </summary>
	public void Show(string title, string message, Callback ok, bool withCancel) {
		Open(title, message, ok, null, withCancel);
	}

	private void Open(string title, string message, Callback ok, Callback cancel, bool withCancel) {
		titleLabel.text = title;
		messageLabel.text = message;
		onOk = ok;
		onCancel = cancel;
		cancelButton.SetActive(withCancel);
		gameObject.SetActive(true);
	}

	private void OnOk(GameObject go) {
		gameObject.SetActive(false);
		if (onOk != null) {
			onOk(go);
		}
	}

	private void OnCancel(GameObject go) {
		gameObject.SetActive(false);
		if (onCancel != null) {
			onCancel(go);
		}
	}
}
