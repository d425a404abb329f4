/*
 * Declares an empty subclass that inherits all its state from M_ASBonusOverTimeStatus.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_ASAuraOverTimeStatus : M_ASBonusOverTimeStatus
{
}
