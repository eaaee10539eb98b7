using UnityEngine;

/// <summary>
/// The draw's confirmation: a question with one draw, ten draws and cancel, each calling its
/// callback and closing the box.
/// </summary>
public class GachaMessageBox : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel messageLabel;
	public GameObject oneButton;
	public GameObject tenButton;
	public GameObject cancelButton;

	private MessageBox.Callback onOne;
	private MessageBox.Callback onTen;
	private MessageBox.Callback onCancel;

	void Awake() {
		UIEventListener.Get(oneButton).onClick = delegate(GameObject go) { Answer(onOne, go); };
		UIEventListener.Get(tenButton).onClick = delegate(GameObject go) { Answer(onTen, go); };
		UIEventListener.Get(cancelButton).onClick = delegate(GameObject go) { Answer(onCancel, go); };
	}

	/// <summary>
	/// canTen shows the ten draws button; onlyTen hides the one draw button.
	/// </summary>
	public void Show(string title, string message, bool canTen, bool onlyTen, MessageBox.Callback one, MessageBox.Callback ten, MessageBox.Callback cancel) {
		titleLabel.text = title;
		messageLabel.text = message;
		onOne = one;
		onTen = ten;
		onCancel = cancel;
		oneButton.SetActive(!onlyTen);
		tenButton.SetActive(canTen);
		gameObject.SetActive(true);
	}

	private void Answer(MessageBox.Callback callback, GameObject go) {
		gameObject.SetActive(false);
		if (callback != null) {
			callback(go);
		}
	}
}
