/*
 * Blink-away skill data: whether it blinked, a radius and a target position.
 */
using UnityEngine;

public interface IM_BlinkAwaySkill : IM_ActiveSkill, IM_Action, IM_Skill {
	bool blinked { get; set; }

	float radius { get; set; }

	Vector3 targetPos { get; set; }
}
