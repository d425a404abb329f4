/*
 * The unit's physical hits also take a percent of the target's current health as direct damage and
 * heal the unit by the same amount. This is done by an Addon attached in OnDamageCreated.
 */
using Newtonsoft.Json.Linq;

public class C_FeastSkill
	: C_PassiveSkill<M_FeastSkill>
{
	public class Addon
		: PassiveSkillDamageAddon<M_FeastSkill>
	{
		public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;
		
		protected override void OnApply()
		{
			// Based on the target's health before this hit applies: 200 health at 5 percent gives
			// 10 damage and 10 healing.
			var value = damage.target.health * model.percent / 100f;

			// Each extra damage record is applied at once, and the returned result is disposed
			// right away.
			CS_Damage.Apply(
				M_Damage.Get(DamageType.Direct, value, unit, damage.target)
			).Dispose();

			CS_Damage.Apply(
				M_Damage.Get(DamageType.Heal, value, unit, unit)
			).Dispose();
		}
	}



	public C_FeastSkill(M_FeastSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_FeastSkill(M_FeastSkill _model, M_Unit _unit, bool fromSave)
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
			PassiveSkillDamageAddon<M_FeastSkill>.Get<Addon>(
				model, unit, damage
			)
		);
	}
}
