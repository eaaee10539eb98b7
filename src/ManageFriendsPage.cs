using UnityEngine;

/// <summary>
/// The friends page. Other players' data is fetched for their cards without the collections in
/// friendIgnoreArr: a card needs their units and team (the leader) and their base data.
/// </summary>
public class ManageFriendsPage : UIFramePage {
	public static string[] friendIgnoreArr = UserDataObject.GetIgnoreCollectionNames(new string[] { "Units", "Team", "UserData" });
}
