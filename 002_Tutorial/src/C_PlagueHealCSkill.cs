/*
 * Heal class skill turned against enemies: it targets the nearest attackable enemy and applies
 * magical damage of the group's amount with an anti-heal effect. A new instance also gives the
 * unit a PlagueAntiHeal passive skill.
 */
using Newtonsoft.Json.Linq;

public class C_PlagueHealCSkill : C_HealCSkill
{
	//construct

	public C_PlagueHealCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
		var passiveSkillModel = new M_PassiveSkill() { name = "PlagueAntiHeal"};
		_unit.passiveSkills.Add(passiveSkillModel);
		// The controller instance isn't stored here; the passive list is then marked dirty and
		// committed.
		new C_PlagueAntiHealSkill(passiveSkillModel, unit);
		unit.SetDirty(M_Unit._passiveSkills);
		unit.Commit(M_Unit._passiveSkills);
	}

	public C_PlagueHealCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//interface

	protected override void DetermineTargets()
	{
		jc.Clear();

		// Unlike the base, the whole enemy team is taken with no exclusion, and enemies added
		// later are appended.
		jc.InsertRange(0, unit.team.enemy.units);

		targetsSub = unit.team.enemy.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(unit =>
		{
			jc.Add(unit);
		});
	}

	protected override M_Unit FindValidTarget()
	{
		jc = SortByDistance();

		for (int i = 0; i < jc.Count; i++)
		{
			var target		= jc[i];

			if (target.canBeAttacked)
				return target;
		}

		return null;
	}

	protected override M_Damage CreateDamage()
	{
		return M_Damage.Get(DamageType.Magical, csGroup.amount, unit, _model.target);
	}

	protected override void Interact()
	{
		var damage = CS_Damage.Apply(CreateDamage());

		// effect
		var effect = M_Effect.Get();
		effect.unit = damage.target;
		Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/anti-heal");

		damage.Dispose();
	}
}
