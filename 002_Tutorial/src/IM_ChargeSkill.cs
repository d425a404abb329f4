/*
 * Charge skill data, with a set of knocked units that holds each unit once.
 */
using System.Collections.Generic;

public interface IM_ChargeSkill : IM_ActiveSkill, IM_Action, IM_Skill {
    float currentSpeed { get; set; }

    float damage { get; set; }

    HashSet<M_Unit> knockedUnits { get; set; }
}
