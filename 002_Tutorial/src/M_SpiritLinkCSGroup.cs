/*
 * Spirit link skill group that adds duration, share and unit count values. It also holds plain
 * runtime data: a list of subgroups, an int-keyed subgroup lookup and a set of busy units.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

public class M_SpiritLinkCSGroup : M_CSGroup
{
	#region nonpersistent
	public class Subgroup
	{
		/// <summary>
		/// Not initialized here, so a new Subgroup has it null.
		/// </summary>
		public List<M_Unit> units;
	}

	public List<Subgroup> subgroups = new List<Subgroup>();
	public Dictionary<int, Subgroup> subgroupsByUnit = new Dictionary<int, Subgroup>();
	public HashSet<M_Unit> busyUnits = new HashSet<M_Unit>();
	#endregion

	#region properties
	public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _share = new ReactiveProperty<float>();
	public static ReactiveProperty<int> _unitCount = new ReactiveProperty<int>();

	public float duration
	{
		get => _duration.Get(this);
		set => _duration.Set(this, value);
	}

	public float share
	{
		get => _share.Get(this);
		set => _share.Set(this, value);
	}

	public int unitCount
	{
		get => _unitCount.Get(this);
		set => _unitCount.Set(this, value);
	}
	#endregion
}
