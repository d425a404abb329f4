/*
 * Can frighten the targets of the unit's physical hits. An Addon is attached to each physical
 * damage. Before application it rolls against model.percent, and if the attacker's total damage
 * beats the target's, it activates a fear status on the target for model.duration.
 */
using Newtonsoft.Json.Linq;

public class C_FearsomeAttackSkill
	: C_PassiveSkill<M_FearsomeAttackSkill>
{
	public class Addon
		: PassiveSkillDamageAddon<M_FearsomeAttackSkill>
	{
		public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;

		static readonly IC_Status<M_FearStatus> _statusController = M_Status.LookForController<M_FearStatus>();
		
		protected override void OnApply()
		{
			// Targets that can't be attacked are skipped before any roll is made.
			if (damage.target.canBeAttacked && Global.rnd.Value() < model.percent / 100f)
			{
				// Total damage is (base + bonus) × multiplier, so 10 base, 5 bonus and ×2 give 30.
				// This must strictly exceed the target's figure; a tie does not frighten.
				var dam = (damage.source.damage + damage.source.bonusDamage) * damage.source.damageMult;
				var pow = (damage.target.damage + damage.target.bonusDamage) * damage.target.damageMult;

				if (dam > pow)
				{
					// An existing fear status is reused. Only a missing one is created, with
					// permanent scope, and either way it is activated for this skill's duration.
					var status = _statusController.GetStatus(damage.target)
						?? _statusController.CreateStatus(damage.target,
							StatusScope.Permanent, StatusPriority.Temporary, commit: true
						);

					_statusController.Activate(status, model.duration);
				}                
			}
		}
	}



	public C_FearsomeAttackSkill(M_FearsomeAttackSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_FearsomeAttackSkill(M_FearsomeAttackSkill _model, M_Unit _unit, bool fromSave)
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
			PassiveSkillDamageAddon<M_FearsomeAttackSkill>.Get<Addon>(
				model, unit, damage
			)
		);
	}
}
