/*
 * Empty subtype of M_StatBonusStatus with no state of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_ArmorBonusStatus : M_StatBonusStatus
{
}
