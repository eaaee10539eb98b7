using UnityEngine;

/// <summary>
/// What a filter button stands for: a rarity, a skill type, a unit element or a weapon type.
/// </summary>
public class FilterBtnValue : MonoBehaviour {
	public int rare;
	public Skill.Type skillType;
	public int elementType;
	public int weaponType;
}
