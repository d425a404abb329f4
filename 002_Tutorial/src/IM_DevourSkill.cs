/// <summary>
/// Devour skill data: fixed and percent damage plus a range.
/// </summary>
public interface IM_DevourSkill : IM_ActiveSkill, IM_Action, IM_Skill {
    float fixedDamage { get; set; }

    float percentDamage { get; set; }

    float range { get; set; }
}
