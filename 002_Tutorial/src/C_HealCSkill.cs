/*
 * Class skill that heals the nearest wounded ally within range 8 while its class-skill group is
 * active. DetermineTargets seeds the candidate list with the team minus the caster and appends
 * later arrivals. FindValidTarget and FillPathTargetsList filter that list the same way, and
 * Interact applies a heal of the group's amount and spawns a heal effect.
 */
using Newtonsoft.Json.Linq;

public class C_HealCSkill : C_ClassSkill<M_CSkill, M_HealCSGroup>
{
	//property

	public override string BTName => "NC-HealCSkill";

	public override float SkillRange => 8f;

	public override string[] animationNames => _animationNames;

	//construct

	public C_HealCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_HealCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//public

	public override bool ReadyToAct()
	{
		// An inactive group blocks the skill even when a target is already held.
		if (!csGroup.active)
		{
			return false;
		}

		M_Unit target = _model.target;

		//check if target is still applicable
		if (target != null && !target.traits.HasAny(Traits.Dead | Traits.Hidden) && target.health < target.totalMaxHealth && InRange(target))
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
		// The caster is excluded here; units inserted into the team later are appended by the
		// subscription and ordered on the next SortByDistance.
		jc.Remove(unit);

		targetsSub = unit.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(unit =>
		{
			jc.Add(unit);
		});
	}

	protected override M_Unit FindValidTarget()
	{
		jc = SortByDistance();

		//find normal target
		for (int i = 0; i < jc.Count; i++)
		{
			M_Unit target = jc[i];

			if (!target.hidden && !target.traits.HasAny(Traits.Dead) && target.health < target.totalMaxHealth)
				return target;
		}

		return null;
	}

	protected override void Interact()
	{
		// The heal is applied first, its target is copied to the effect, and only then is the
		// damage object disposed.
		M_Damage damage = CS_Damage.Apply(CreateDamage());

		// effect
		M_Effect effect = M_Effect.Get();
		effect.unit = damage.target;
		Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/heal");

		damage.Dispose();
	}

	protected override M_Damage CreateDamage()
	{
		return M_Damage.Get(DamageType.Heal, csGroup.amount, unit, _model.target);
	}

	private static readonly string[] _animationNames =
	{
		"cast",
		"cast-recovery"
	};

	protected override System.Collections.Generic.List<M_Unit> FillPathTargetsList()
	{
		var list = ListPool<M_Unit>.Claim(jc.Count);

		for (int i = 0; i < jc.Count; i++)
		{
			var unit = jc[i];
			if (!unit.hidden && !unit.traits.HasAny(Traits.Dead) && unit.health < unit.totalMaxHealth)
				list.Add(unit);
		}

		return list;
	}
}
