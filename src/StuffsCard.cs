using UnityEngine;

/// <summary>
/// How much a skill or item card shows: only the icon, or the icon with its name and count.
/// </summary>
public enum StuffCardType {
	OnlyIcon,
	ShortData,
}

/// <summary>
/// A card of a skill: its icon in a rarity border, its name, and how many the player holds.
/// </summary>
public class StuffsCard : MonoBehaviour {
	public UISprite BorderSprite;
	public UISprite IconSprite;
	public UILabel NameLabel;
	public UILabel NumLabel;
	public UIStarCount Rare;
	public SelectBorder selector;
	public int skillID;
	public StuffCardType sType;

	/// <param name="showNum">Shows how many of the skill the player holds.</param>
	public void Setup(int id, StuffCardType type, bool showNum) {
		skillID = id;
		sType = type;
		Skill skill = Skill.GetSkill(id);
		int rare = skill != null ? skill.Rare : 0;
		BorderSprite.spriteName = UnitsCard.GetCircleBorderName(rare);
		IconSprite.spriteName = "skill_icon_" + id;
		NameLabel.text = skill != null && type == StuffCardType.ShortData ? skill.Name : string.Empty;
		NumLabel.text = showNum ? "x" + ClientData.instance.GetSkillNum(id) : string.Empty;
		Rare.star = rare;
		Rare.Modify();
	}

	public static string GetSkillIconName(int id) {
		return "skill_icon_" + id;
	}

	public void SelectCard(bool selected) {
		if (selector != null) {
			selector.SetSelect(selected);
		}
	}
}
