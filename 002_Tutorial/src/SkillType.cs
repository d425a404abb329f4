/// <summary>
/// Skill kinds: action, active, passive and class.
/// </summary>
public enum SkillType
{
	Action,
	Active,
	Passive,
	Class
}
