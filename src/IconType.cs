/// <summary>
/// Which icon list an icon id belongs to.
/// </summary>
public enum IconType {
	Item,
	Skill,
	Buff,
	Misc,
	Weapon,
	Achievement,
	Building,
}
