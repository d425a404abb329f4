/// <summary>
/// Empty passive skill type carrying only what M_PassiveSkill defines.
/// </summary>
public class M_AntiHealSkill : M_PassiveSkill
{
}
