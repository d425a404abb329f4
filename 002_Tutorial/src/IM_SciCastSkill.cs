/// <summary>
/// Sci cast skill data: paired buff and debuff values for armor, as and damage, plus a CastType and
/// a Stat.
/// </summary>
public interface IM_SciCastSkill : IM_ActiveSkill, IM_Action, IM_Skill {
	float armorBuff { get; set; }

	float armorDebuff { get; set; }

	float asBuff { get; set; }

	float asDebuff { get; set; }

	M_SciCastSkill.CastType castType { get; set; }

	float damageBuff { get; set; }

	float damageDebuff { get; set; }

	Stat stat { get; set; }
}
