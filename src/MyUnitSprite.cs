/// <summary>
/// The picture of a unit on a card: the unit's own, or for a player's main unit the player's
/// avatar.
/// </summary>
public class MyUnitSprite : UISprite {
	public void Setup(int unitID) {
		spriteName = unitID.ToString();
	}

	public void Setup(AvatarObject ao) {
		spriteName = "avatar_" + ao.classID;
	}
}
