using UnityEngine;

/// <summary>
/// A dialog of the lobby: a title, a message, an input box where it asks for text, and a yes and
/// a no button. Each button hides the dialog and hands its object to that button's callback.
/// </summary>
public class MessagePage : MonoBehaviour {
	public delegate void Callback(GameObject go);

	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIInput InputBox;
	public GameObject YesButton;
	public GameObject NoButton;

	private Callback onYes;
	private Callback onNo;

	void Awake() {
		UIEventListener.Get(YesButton).onClick = OnYes;
		UIEventListener.Get(NoButton).onClick = OnNo;
	}

	/// <summary>
	/// Shows the dialog; a null callback only closes it.
	/// </summary>
	public void Setup(string title, string msg, Callback yes, Callback no) {
		titleLabel.text = title;
		messageLabel.text = msg;
		onYes = yes;
		onNo = no;
		gameObject.SetActive(true);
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
