using UnityEngine;

/// <summary>
/// The lobby's right-hand page: it shows the one child named by the URL's third part,
/// "/switchcontentpage/backpack/" shows "backpack", and hides the others.
/// </summary>
public class SwitchContentPage : UIFramePage {
	public UISprite portrait;
	public UILabel portraitName;

	public override void OnOpen(string[] param) {
		string content = param.Length > 2 ? param[2] : string.Empty;
		foreach (Transform child in transform) {
			child.gameObject.SetActive(child.name == content);
		}
		base.OnOpen(param);
	}

	/// <summary>
	/// Shows the portrait of the unit portraitID and the name of the player UID, as last fetched
	/// (none for an empty id).
	/// </summary>
	public void SetupPortraits(int portraitID, string UID) {
		portrait.spriteName = portraitID.ToString();
		AvatarObject ao = ClientData.instance.GetAvatarWithUID(UID);
		portraitName.text = ao != null ? ao.name : string.Empty;
	}
}
