/*
 * Tank skill group with reactive duration, armor and speed bonuses, plus plain runtime data:
 * subgroups, an int-keyed lookup, busy units and three radii.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

public class M_TankCSGroup : M_CSGroup
{
	#region nonpersistent
	public class Subgroup
	{
		public M_Unit[] units;
	}

	public List<Subgroup> subgroups = new List<Subgroup>();
	public Dictionary<int, Subgroup> subgroupsByUnit = new Dictionary<int, Subgroup>();
	public HashSet<M_Unit> busyUnits = new HashSet<M_Unit>();

	/// <summary>
	/// These radii are plain fields rather than reactive descriptors, so setting them goes through
	/// no property descriptor.
	/// </summary>
	public float allyRadius;
	public float triggerRadius;
	public float tauntRadius;
	#endregion

	#region properties
	public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _armorBonus = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _speedBonus = new ReactiveProperty<float>();

	public float duration
	{
		get => _duration.Get(this);
		set => _duration.Set(this, value);
	}

	public float armorBonus
	{
		get => _armorBonus.Get(this);
		set => _armorBonus.Set(this, value);
	}

	public float speedBonus
	{
		get => _speedBonus.Get(this);
		set => _speedBonus.Set(this, value);
	}
	#endregion
}
