using UnityEngine;

/// <summary>
/// A tip about a skill: its name, what it does and its details.
/// </summary>
public class TipsHintBox : MonoBehaviour {
	public UILabel NameLabel;
	public UILabel InfoLabel;
	public UILabel DetailLabel;
}
