/*
 * Skill group subtype that adds no members of its own.
 */
using Newtonsoft.Json;

public class M_DodgeCSGroup : M_CSGroup
{
}
