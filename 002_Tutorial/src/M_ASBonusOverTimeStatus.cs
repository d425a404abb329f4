/// <summary>
/// Empty subtype that takes all of its state from M_BonusOverTimeStatus.
/// </summary>
public class M_ASBonusOverTimeStatus : M_BonusOverTimeStatus
{
}
