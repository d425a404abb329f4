/*
 * Empty subtype of M_StatBonusStatus; stat, value and percentage are inherited.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_HealthBonusStatus : M_StatBonusStatus
{
}
