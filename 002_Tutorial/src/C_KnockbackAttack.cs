using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Melee hit that also knocks back every other live candidate within 24 of the first target, away
/// from the caster.
/// </summary>
public class C_KnockbackAttack : C_DefaultAttack
{
	//construct
	public C_KnockbackAttack(M_DefaultAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_KnockbackAttack(M_DefaultAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected M_Knockback CreateKnockback(M_Unit target)
	{
		//				knock back away from CASTER:
		return M_Knockback.Get(KnockbackType.Fly, 200f, -150f, unit.view.tr.position, target.view.tr.position, null);
	}

	protected override void Interact()
	{
		// Create temp damage instance to set up a target for [M_Damage.target] (damage counts to the first target in skill range)
		M_Damage firstTargetEvade = M_Damage.Get(DamageType.Physical, 0f, unit, _model.target);
		// Evasion is rolled once on a zero-damage probe. The real damage is then marked
		// CantBeEvaded so it is not rolled twice.
		firstTargetEvade.target.fightController.TryToEvade(firstTargetEvade);
		bool noKnockbackEffectForFirstTarget = firstTargetEvade.evaded;

		M_Damage damage = CreateDamage();
		damage.type |= DamageType.CantBeEvaded;

		M_Unit firstTarget = damage.target;

		Vector3 hitPos = firstTarget.view.transform.position;

		// Check evasion for the first target
		if (!noKnockbackEffectForFirstTarget)
		{
			M_Knockback knockback = CreateKnockback(damage.target); //Knocks the enemies back a bit again.
			knockback.damage = damage;
			damage.target.fightController.ApplyKnockBack(knockback);
		}

		// do the splash
		for (int i = 0; i < jc.Count; i++)
		{
			if (jc[i] == firstTarget)
				continue;

			if (jc[i].dead)
				continue;

			// Distance is measured from the first target's position, not the caster's.
			if (DistanceUtils.Distance(hitPos, jc[i]) > 24f)
				continue;

			// show knockback and perform it but do not inflict any damage
			firstTargetEvade.evaded = false;
			firstTargetEvade.target = jc[i];
			firstTargetEvade.target.fightController.TryToEvade(firstTargetEvade);

			if (!firstTargetEvade.evaded)
			{
				M_Knockback k = CreateKnockback(jc[i]);
				k.damage = M_Damage.Get(DamageType.Physical | DamageType.CantBeEvaded, 0f, unit, jc[i]);
				k.damage.target = jc[i];
				jc[i].fightController.ApplyKnockBack(k); //Knocks the enemies back a bit again.
			}
		}

		// When the first target evaded, no knockback took the damage, so it is disposed here.
		if (noKnockbackEffectForFirstTarget)
			damage.Dispose();

		firstTargetEvade.Dispose();
	}
}
