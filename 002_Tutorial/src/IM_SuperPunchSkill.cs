/// <summary>
/// Super punch data: an active flag and a mult value.
/// </summary>
public interface IM_SuperPunchSkill : IM_ActiveSkill, IM_Action, IM_Skill {
	bool isActive { get; set; }

	float mult { get; set; }
}
