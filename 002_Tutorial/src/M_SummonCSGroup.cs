/*
 * Summon skill group with a reactive summon level and plain runtime data: subgroups, an int-keyed
 * subgroup lookup and a set of busy units.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using UnityEngine;

public class M_SummonCSGroup : M_CSGroup
{
	public enum SubgroupState { Idle, Started, Summoning, Channeling, Finished }

	#region nonpersistent
	public class Subgroup
	{
		public M_Unit summon;
		public M_Unit[] units;
		public Vector3[] targets;
		public Vector3 targetPos;
		/// <summary>
		/// A new Subgroup starts in Idle, the enum's first member, with targetsAreSet and isHeld
		/// both false.
		/// </summary>
		public SubgroupState state;
		public M_Effect pentagram;
		public float startTime;
		public bool targetsAreSet;
		public bool isHeld;
	}

	public List<Subgroup> subgroups = new List<Subgroup>();
	public Dictionary<int, Subgroup> subgroupsByUnit = new Dictionary<int, Subgroup>();
	public HashSet<M_Unit> busyUnits = new HashSet<M_Unit>();
	#endregion

	#region properties
	public static ReactiveProperty<int> _summonLevel = new ReactiveProperty<int>();

	public int summonLevel
	{
		get => _summonLevel.Get(this);
		set => _summonLevel.Set(this, value);
	}
	#endregion
}
