/*
 * Empty subtype of M_BonusOverTimeStatus that adds no state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_SpeedBonusOverTimeStatus : M_BonusOverTimeStatus
{
}
