/*
 * When the unit dies, hides it and spawns an explosion effect at its position. During a fight, the
 * effect also carries an ExplodeAddon built from this skill's model and unit.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_ExplodeOnDeathSkill
	: C_PassiveSkill<M_ExplodeSkill>
{
	public C_ExplodeOnDeathSkill(M_ExplodeSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_ExplodeOnDeathSkill(M_ExplodeSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		// A unit that is already dead gets no death subscription.
		if (unit.dead == true)
			return;

		unit.Get(M_Unit._traits).Cast<EnumObservable<Traits>>().Subscribe(Traits.Dead, OnDeath);
	}


	void OnDeath(bool dead)
	{
		if (dead == false)
			return;

		// Hidden or despawning units are skipped. Because Hidden is set before the effect spawns,
		// a repeated death signal can't explode the unit twice.
		if (unit.traits.HasAny(Traits.Hidden | Traits.DeSpawning))
			return;

		unit.Set(M_Unit._traits, unit.traits | Traits.Hidden);

		var effect = Services.PrefabEffectPool.Create(M_Effect.Get(),
			"Effects/Prefabs/explode-on-death",
			unit.view.tr.position
		);

		if (Global.Root.session.stage == SessionStage.Fight)
			effect.addons.Add(PassiveSkillEffectAddon<M_ExplodeSkill, M_Effect>.Get<ExplodeAddon>(
				model, unit, effect
			));
	}
}
