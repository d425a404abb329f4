/// <summary>
/// Clap skill data: an active skill with a damage value.
/// </summary>
public interface IM_ClapSkill : IM_ActiveSkill, IM_Action, IM_Skill {
    float damage { get; set; }
}
