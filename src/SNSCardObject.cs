using UnityEngine;

/// <summary>
/// A card of the players' social lists (friends, requests, posts): the avatar of the player it
/// shows.
/// </summary>
public class SNSCardObject : MonoBehaviour {
	protected AvatarObject ao;
}
