/// <summary>
/// Hides and disables a devour skill's target once its grab starts.
/// </summary>
public static class DevourSkillExtensions
{
	public static void AfterGrabStart(this M_DevourSkill skill)
	{
		skill.target.Set(M_Unit._traits, skill.target.traits | Traits.Hidden | Traits.Disabled);
	}
}
