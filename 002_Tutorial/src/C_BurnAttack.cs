using Newtonsoft.Json.Linq;

public class C_BurnAttack : C_ChannelingAttack
{
	//construct

	public C_BurnAttack(M_DefaultAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_BurnAttack(M_DefaultAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	public override bool ReadyToAct()
	{
		// Keeps the current target only while it is not burning. A burning one forces a new
		// search.
		M_Unit target = _model.target;

		//check if target is still applicable
		if (target != null && !target.traits.HasAny(Traits.Dead | Traits.Hidden) && InRange(target) && !target.HasStatus<M_BurningStatus>(out _))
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

	//interface

	protected override M_Unit FindValidTarget()
	{
		// seek unit without burning because burning units can't be affected
		jc = SortByDistance();

		// When any priority targets are set, only those are considered.
		var priorityTargetsOnly = _model.priorityTargets.Count > 0;
		M_Unit lastUnit = null;

		for (int i = 0; i < jc.Count; i++)
		{
			var target = jc[i];

			if (!target.canBeAttacked)
				continue;

			if (priorityTargetsOnly && !_model.priorityTargets.Contains(target))
				continue;

			if (target.HasStatus<M_BurningStatus>(out _))
				//make sure we always have some kind of target, even if they are all burning
				lastUnit = lastUnit ?? target;
			else
				return target;
		}

		// If every candidate burns, the nearest burning one is returned. Null only when no
		// candidate is attackable.
		return lastUnit;
	}
}
