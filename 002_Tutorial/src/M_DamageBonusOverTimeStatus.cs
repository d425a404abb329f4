/// <summary>
/// Empty subtype of M_BonusOverTimeStatus that adds nothing of its own.
/// </summary>
public class M_DamageBonusOverTimeStatus : M_BonusOverTimeStatus
{
}
