/// <summary>
/// Stun skill data: an active skill with a range.
/// </summary>
public interface IM_StunSkill : IM_ActiveSkill, IM_Action, IM_Skill {
    float range { get; set; }
}
