/// <summary>
/// A row of the skill table (StaticData/Skill.txt) as the unit preview lists it: a Skill.
/// </summary>
public class SkillDataObject : Skill {
}
