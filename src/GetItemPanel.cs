using UnityEngine;

/// <summary>
/// The panel that shows what the player got: its name and amount, until the player closes it.
/// </summary>
public class GetItemPanel : MonoBehaviour {
	public UILabel nameLabel;
	public UILabel numLabel;

	public void Show(ObjectType type, int id, int amount) {
		nameLabel.text = ClientData.instance.GetAnyName(type.ToString().ToLower(), id);
		numLabel.text = "x" + amount;
		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}
