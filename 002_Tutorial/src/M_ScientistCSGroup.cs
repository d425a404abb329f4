/*
 * Summon skill group subtype that declares no members of its own.
 */
using Newtonsoft.Json;

public class M_ScientistCSGroup : M_SummonCSGroup
{
}
