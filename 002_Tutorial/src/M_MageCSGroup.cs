/*
 * Mage skill group that combines reactive damage and two join-period values with plain runtime
 * bookkeeping of subgroups, busy units and the last release time.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

public class M_MageCSGroup : M_CSGroup
{
	public enum CastResult { None, Finished, Cancelled };

	#region nonpersistent
	public class Subgroup
	{
		public M_Unit[] units;
		public bool[] joined;
		public M_Unit target;
		public float lastJoin;
		/// <summary>
		/// A new Subgroup starts at None, the enum's default first member.
		/// </summary>
		public CastResult result;
	}

	public List<Subgroup> subgroups = new List<Subgroup>();
	/// <summary>
	/// A set, so adding the same unit twice has no effect.
	/// </summary>
	public HashSet<M_Unit> busyUnits = new HashSet<M_Unit>();
	public float lastReleaseTime;
	#endregion

	#region properties
	public static ReactiveProperty<float> _damage = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _joinPeriod = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _afterJoinPeriod = new ReactiveProperty<float>();

	public float damage
	{
		get => _damage.Get(this);
		set => _damage.Set(this, value);
	}

	public float joinPeriod
	{
		get => _joinPeriod.Get(this);
		set => _joinPeriod.Set(this, value);
	}

	public float afterJoinPeriod
	{
		get => _afterJoinPeriod.Get(this);
		set => _afterJoinPeriod.Set(this, value);
	}
	#endregion
}
