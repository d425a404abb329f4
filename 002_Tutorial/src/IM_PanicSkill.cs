/// <summary>
/// Panic skill data: a speed bonus with taunt and trigger radii.
/// </summary>
public interface IM_PanicSkill : IM_ActiveSkill, IM_Action, IM_Skill {
	float speedBonus { get; set; }

	float tauntRadius { get; set; }

	float triggerRadius { get; set; }
}
