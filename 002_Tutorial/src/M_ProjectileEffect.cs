/*
 * Projectile effect that carries an optional pooled damage record and per-type strategy state.
 * Source and Target read from and write to the damage record when one is attached, and fall back
 * to the local fields otherwise. Clone deep-copies the damage and each state. OnRelease disposes
 * the damage, clears the state and resets flags before the base release.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using UnityEngine;

public class M_ProjectileEffect : M_Effect
{
	public M_Damage damage;
	public M_Unit source;
	public M_Unit target;
	public bool end, finished, dead;
	public Vector3 groundTarget;
	public float time; // current travel time
	[JsonIgnore] public float currentSpeed;
	public bool rotate;
	public Vector3 offset; // target offset
	public Vector3 startPosition; // initial position
	public string strategyName;
	[JsonProperty] private Dictionary<System.Type, ProjectileState> runtimeParameters = new Dictionary<System.Type, ProjectileState>();

	[JsonIgnore]
	public M_Unit Source
	{
		get => (damage?.source ?? source);
		set
		{
			if (damage == null)
			{
				source = value;
			}
			else
			{
				damage.source = value;
			}
		}
	}

	[JsonIgnore]
	public M_Unit Target
	{
		get => (damage?.target ?? target);
		set
		{
			if (damage == null)
			{
				target = value;
			}
			else
			{
				damage.target = value;
			}
		}
	}

	// target position at the current moment
	public Vector3 TargetPosition => dead || Target == null ? groundTarget : Target.view.transform.position;

	public T GetState<T>() where T : ProjectileState, new()
	{
		// State is created lazily, one instance per requested type, and later calls with the same
		// T return that same instance.
		if (!runtimeParameters.TryGetValue(typeof(T), out var param))
		{
			param = new T();
			runtimeParameters[typeof(T)] = param;
		}
		return (T)param;
	}

	public override M_Effect Clone()
	{
		var p = (M_ProjectileEffect)base.Clone();

		p.damage = damage?.Clone();
		p.currentSpeed = currentSpeed;
		p.dead = dead;
		p.end = end;
		p.finished = finished;
		p.groundTarget = groundTarget;
		p.isInvisible = isInvisible;
		p.offset = offset;
		p.rotate = rotate;
		p.source = source;
		p.startPosition = startPosition;
		p.strategyName = strategyName;
		p.target = target;
		p.time = time;

		foreach (var (key, parameter) in runtimeParameters)
		{
			p.runtimeParameters[key] = parameter.Clone();
		}

		return p;
	}

	protected override void OnRelease()
	{
		end = finished = dead = rotate = false;

		damage?.Dispose();
		damage = null;

		time = currentSpeed = 0;
		strategyName = null;

		runtimeParameters.Clear();

		base.OnRelease();
	}
}
