/// <summary>
/// An active skill: action and skill data plus a duration.
/// </summary>
public interface IM_ActiveSkill : IM_Action, IM_Skill {
	float duration { get; set; }
}
