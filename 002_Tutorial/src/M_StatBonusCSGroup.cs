/*
 * A stat bonus skill group and seven empty subtypes; none of them declares members, so they differ
 * only by type.
 */
using Newtonsoft.Json;

public class M_StatBonusCSGroup : M_CSGroup
{
}

public class M_DamageBonusCSGroup : M_StatBonusCSGroup
{
}

public class M_DamageAuraCSGroup : M_StatBonusCSGroup
{
}

public class M_ArmorBonusCSGroup : M_StatBonusCSGroup
{
}

public class M_ArmorAuraCSGroup : M_StatBonusCSGroup
{
}

public class M_ASBonusCSGroup : M_StatBonusCSGroup
{
}

public class M_ASAuraCSGroup : M_StatBonusCSGroup
{
}

public class M_HPAuraCSGroup : M_StatBonusCSGroup
{
}
