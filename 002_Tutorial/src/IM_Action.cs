/*
 * Shared data of an action: its controller, timing, cooldown and mana values, target, and search
 * state.
 */
using System.Collections.Generic;

public interface IM_Action {
	IC_Action controller { get; set; }

	int attackState { get; set; }

	float lastSortTime { get; set; }

	/// <summary>
	/// A set, so the same unit is held at most once.
	/// </summary>
	HashSet<M_Unit> priorityTargets { get; set; }

	float channelDuration { get; set; }

	float cooldown { get; set; }

	float elapsedCooldown { get; set; }

	string icon { get; set; }

	float manaCost { get; set; }

	string name { get; set; }

	float nextSearchTime { get; set; }

	bool searching { get; set; }

	string subType { get; set; }

	M_Unit target { get; set; }

	float castStartTime { get; set; }
}
