/// <summary>
/// Armor reduction data: an amount and whether it is a percentage.
/// </summary>
public interface IM_ReduceArmorAroundSkill : IM_ActiveSkill, IM_Action, IM_Skill {
	float amount { get; set; }

	bool percentage { get; set; }
}
