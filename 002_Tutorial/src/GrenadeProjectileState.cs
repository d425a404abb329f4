/*
 * Per-projectile state holding a start position and a height, which Clone copies into a fresh
 * instance.
 */
using UnityEngine;

using Newtonsoft.Json;

public class GrenadeProjectileState : ProjectileState
{
	public Vector3 originalPosition;
	public float maxHeight;

	public override ProjectileState Clone()
	{
		var state = new GrenadeProjectileState();
		state.maxHeight = maxHeight;
		state.originalPosition = originalPosition;
		return state;
	}
}
