/// <summary>
/// The skill patterns (Skill.AttackPattern) under the names the stage preview uses: Standard is a
/// skill aimed at one cell, which needs a target there.
/// </summary>
public static class SkillPattern {
	public const Skill.AttackPattern Standard = Skill.AttackPattern.Circle;
}
