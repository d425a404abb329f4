/// <summary>
/// Empty subtype; stat, value, percentage and tickTimer come from M_BonusOverTimeStatus.
/// </summary>
public class M_ArmorBonusOverTimeStatus : M_BonusOverTimeStatus
{
}
