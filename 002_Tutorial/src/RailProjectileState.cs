/*
 * Rail projectile state that claims a pooled list and a pooled set when constructed and returns
 * them in its finalizer.
 */
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

public class RailProjectileState : ProjectileState
{
	[JsonIgnore] public List<M_Unit> newTargets = ListPool<M_Unit>.Claim(8);
	public HashSet<M_Unit> damagedTargets = HashSetPool<M_Unit>.Claim();
	public bool firstTargetPassed;
	public Vector3 normalizedDirection;
	[JsonIgnore] public bool usingMaxRange;

	public override ProjectileState Clone()
	{
		var state = new RailProjectileState();
		state.firstTargetPassed = firstTargetPassed;
		state.normalizedDirection = normalizedDirection;
		// The clone gets its own pooled set, filled with a copy of this one; newTargets and
		// usingMaxRange start fresh.
		state.damagedTargets.UnionWith(damagedTargets);
		return state;
	}

	~RailProjectileState()
	{
		ListPool<M_Unit>.Release(newTargets);
		HashSetPool<M_Unit>.Release(damagedTargets);
	}
}
