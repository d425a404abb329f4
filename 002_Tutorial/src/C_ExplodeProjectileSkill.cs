/*
 * Makes the unit's physical hits explode. OnDamageCreated attaches an Addon to each physical
 * damage. Before the damage applies, the Addon spawns an explosion effect carrying an ExplodeAddon
 * with this skill's model and unit.
 */
using Newtonsoft.Json.Linq;

public class C_ExplodeProjectileSkill
	: C_PassiveSkill<M_ExplodeSkill>
{
	class Addon
		: PassiveSkillDamageAddon<M_ExplodeSkill>
	{
		public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;
		
		protected override void OnApply()
		{
			// With no target unit, the projectile's ground target marks the spot, so in that case
			// damage.projectile must be set.
			var position = damage.target == null
				? damage.projectile.groundTarget
				: damage.target.view.tr.position;

			var effect = Services.PrefabEffectPool.Create(M_Effect.Get(),
				"Effects/Prefabs/explode-attack",
				position
			);

			effect.addons.Add(
				PassiveSkillEffectAddon<M_ExplodeSkill, M_Effect>.Get<ExplodeAddon>(
					model, unit, effect
				)
			);
		}
	}



	public C_ExplodeProjectileSkill(M_ExplodeSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_ExplodeProjectileSkill(M_ExplodeSkill _model, M_Unit _unit, bool fromSave)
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
		// Only physical damage gets the explosion addon.
		if (damage.type.Has(DamageType.Physical) == false)
			return;

		damage.AddAddon(
			PassiveSkillDamageAddon<M_ExplodeSkill>.Get<Addon>(
				model, unit, damage
			)
		);
	}
}
