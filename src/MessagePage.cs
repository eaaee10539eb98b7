using UnityEngine;

/// <summary>
/// A dialog of the lobby: a title, a message, an input box where it asks for text, a yes and a no
/// button and, where it offers a third choice, an OK button. Each button hides the dialog and hands
/// its object to that button's callback.
/// </summary>
public class MessagePage : MonoBehaviour {
	public delegate void Callback(GameObject go);

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIInput InputBox;
	public GameObject YesButton;
	public GameObject NoButton;
	public GameObject OKButton;

	private Callback onOK;
	private Callback onYes;
	private Callback onNo;

	void Awake() {
		UIEventListener.Get(YesButton).onClick = OnYes;
		UIEventListener.Get(NoButton).onClick = OnNo;
		UIEventListener.Get(OKButton).onClick = OnOK;
	}

	/// <summary>
	/// Shows the dialog with its yes and no buttons; a null callback only closes it.
	/// </summary>
	public void Setup(string title, string msg, Callback yes, Callback no) {
		Setup(title, msg, null, yes, no);
	}

	/// <summary>
	/// Shows the dialog with the OK button too, where ok is given.
	/// </summary>
	public void Setup(string title, string msg, Callback ok, Callback yes, Callback no) {
		titleLabel.text = title;
		messageLabel.text = msg;
		onOK = ok;
		onYes = yes;
		onNo = no;
		OKButton.SetActive(ok != null);
		gameObject.SetActive(true);
	}

	void OnOK(GameObject go) {
		gameObject.SetActive(false);
		if (onOK != null) {
			onOK(gameObject);
		}
	}

	void OnYes(GameObject go) {
		gameObject.SetActive(false);
		if (onYes != null) {
			onYes(gameObject);
		}
	}

	void OnNo(GameObject go) {
		gameObject.SetActive(false);
		if (onNo != null) {
			onNo(gameObject);
		}
	}
}
