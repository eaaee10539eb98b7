using UnityEngine;

/// <summary>
/// The players' board panel; it keeps the posts it last loaded.
/// </summary>
public class SNSPanel : MonoBehaviour {
	public ChatPostObject[] PostCache = new ChatPostObject[0];
}
