/*
 * Empty subtype of M_DamageOverTimeStatus that adds no state.
 */
using Newtonsoft.Json;

public class M_BurningStatus : M_DamageOverTimeStatus
{
}
