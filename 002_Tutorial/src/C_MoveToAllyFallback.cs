/*
 * Lowest-priority action that moves the unit within range 8 of the nearest busy, visible teammate
 * and idles there, with a one-second cooldown and no sound. Candidates are the team minus the
 * unit, plus later arrivals. ReadyToAct keeps the current ally while it stays busy, alive, visible
 * and in range, and otherwise searches again.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

/// <summary>
/// moves archer (or other ranged) temporarily close to the unit, but too far away to be killed by melee or ranged attacks
/// </summary>
public class C_MoveToAllyFallback : C_Action<M_Action>
{
	//property

	public override string BTName => "NC-Fallback";

	public override int priority => (int)ActionPriority.None;

	public override string[] animationNames => _animationNames;

	public override float SkillRange => 8f;

	protected override CommitPoint CastCommitPoint => CommitPoint.StartFirstAnimation;

	//construct

	public C_MoveToAllyFallback(M_Action model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	public C_MoveToAllyFallback(M_Action model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
		// Only new instances get the one-second cooldown; the fromSave constructor leaves it
		// unset.
		_model.cooldown = 1f;
	}

	protected override void PlaySound()
	{
	}

	//public

	public override bool ReadyToAct()
	{
		M_Unit target = _model.target;

		//check if target is still applicable
		if (target != null && target.busy && !target.traits.HasAny(Traits.Dead | Traits.Hidden) && InRange(target))
		{
			_model.searching = false;
			return true;
		}

		target = FindValidTarget();
		if (target != null && InRange(target))
		{
			_model.target = target;
			_model.searching = false;
			return true;
		}

		return false;
	}

	protected override void DetermineTargets()
	{
		jc.Clear();

		jc.InsertRange(0, unit.team.units);
		jc.Remove(unit);

		targetsSub = unit.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(unit =>
		{
			jc.Add(unit);
		});
	}

	protected override M_Unit FindValidTarget()
	{
		jc = SortByDistance();

		for (int i = 0; i < jc.Count; i++)
		{
			M_Unit target = jc[i];

			// Unlike ReadyToAct, this check doesn't exclude dead units; only busy and hidden are
			// tested.
			if (target.busy && !target.hidden)
				return target;
		}

		return null;
	}

	private static readonly string[] _animationNames =
	{
		"idle"
	};

	protected override List<M_Unit> FillPathTargetsList()
	{
		var list = ListPool<M_Unit>.Claim(jc.Count);

		for (int i = 0; i < jc.Count; i++)
		{
			var unit = jc[i];
			// Path targets use the same filter as FindValidTarget, so pathing aims only at allies
			// the action could pick.
			if (!unit.hidden && unit.busy)
				list.Add(unit);
		}

		return list;
	}
}
