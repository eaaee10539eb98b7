/// <summary>
/// The kinds of things the server gives or a card shows: a unit, a skill, an item, a weapon, a
/// skill item, gold or gems; MAX stands for none of them.
/// </summary>
public enum ObjectType {
	Unit,
	Skill,
	Item,
	Weapon,
	SkillItem,
	Gold,
	Gem,
	MAX,
}
