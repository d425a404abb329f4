/*
 * Summon skill group subtype that declares no members of its own.
 */
using Newtonsoft.Json;

public class M_CultistCSGroup : M_SummonCSGroup
{
}
