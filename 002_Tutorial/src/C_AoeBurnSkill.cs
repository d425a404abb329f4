/*
 * Makes the unit's physical hits spawn a flame burst that sets enemies near the hit point burning.
 * OnDamageCreated attaches an Addon to each physical damage. Before the damage applies, the Addon
 * creates a flame-burst effect at the target and attaches a BurnAddon to it. When that effect
 * applies its addons, BurnAddon calls back into this controller's BurnAround with the effect's
 * position. Init and OnDispose add and remove the damage subscription as a pair.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_AoeBurnSkill
	: C_PassiveSkill<M_AoeBurnSkill>
{
	/// <summary>
	/// Static readonly, so every instance shares one controller, looked up once when the class
	/// initializes.
	/// </summary>
	static readonly IC_Status<M_BurningStatus> _statusController = M_Status.LookForController<M_BurningStatus>();

	public class Addon
		: PassiveSkillDamageAddon<M_AoeBurnSkill>
	{
		public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;
		
		protected override void OnApply()
		{
			var effect = Services.PrefabEffectPool.Create(M_Effect.Get(), 
				"Effects/Prefabs/flame-burst",
				damage.target.view.tr.position
			);

			effect.addons.Add(
				PassiveSkillEffectAddon<M_AoeBurnSkill, M_Effect>.Get<BurnAddon>(
					model, unit, effect
				)
			);
		}
	}

	public class BurnAddon
		: PassiveSkillEffectAddon<M_AoeBurnSkill, M_Effect>
	{
		protected override void OnApply()
		{
			((C_AoeBurnSkill)model.controller).BurnAround(effect.pos);
		}
	}



	public C_AoeBurnSkill(M_AoeBurnSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_AoeBurnSkill(M_AoeBurnSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		unit.fightController.OnDamageCreated += OnDamageCreated;
	}


	protected override void OnDispose()
	{
		base.OnDispose();
		
		unit.fightController.OnDamageCreated -= OnDamageCreated;
	}


	void OnDamageCreated(M_Damage damage)
	{
		if (damage.type.Has(DamageType.Physical) == false)
			return;

		damage.AddAddon(
			PassiveSkillDamageAddon<M_AoeBurnSkill>.Get<Addon>(
				model, unit, damage
			)
		);
	}


	protected void BurnAround(Vector3 position)
	{
		// Mana is checked once, up front. If the unit can't pay, nothing burns. Otherwise the cost
		// is paid once per burst, however many enemies are in range, even none.
		if (unit.mana < model.manaCost)
			return;

		for (var i = 0; i < unit.team.enemy.units.Count; i++)
		{
			var target = unit.team.enemy.units[i];

			if (DistanceUtils.Distance(target, position) > model.radius)
				continue;

			var status = _statusController.GetStatus(target);

			// An existing burn is reused with its own tick timer and per-tick damage. Only a newly
			// created status takes this skill's values.
			if (status == null)
			{
				status = _statusController.CreateStatus(target,
					StatusScope.Timed, StatusPriority.Temporary, model, commit: true
				);

				// Total duration and damage are split across the ticks. Duration 3 and damage 30
				// over 3 ticks give a tick every 1 for 10 damage each.
				status.tickTimer = model.duration / model.ticks;
				status.damage = model.damage / model.ticks;
			}

			// Reached for new and existing statuses alike, always with this skill's duration.
			_statusController.Activate(status, model.duration);
		}


		unit.Set(M_Unit._mana, unit.mana - model.manaCost);
	}
}
