/*
 * Pooled damage record. Get reuses stacked instances, the stage methods run matching addons, and
 * Dispose releases unfinished addons and pushes the instance back onto the stack.
 */
using System.Collections.Generic;

public class M_Damage
{
	private static Stack<M_Damage> stack = new Stack<M_Damage>(32);
	[Newtonsoft.Json.JsonProperty]
	private List<IDamageAddon> addons = new List<IDamageAddon>();

	public bool valid;

	public DamageType type;
	public float amount;
	public float amountOriginal;
	public M_Unit source;
	public M_Unit target;
	public M_ProjectileEffect projectile;
	public bool evaded;
	public bool crit;

	public static M_Damage Get(DamageType type, float amount, M_Unit source, M_Unit target)
	{
		var d = stack.Count > 0 ? stack.Pop() : new M_Damage();
		d.type = type;
		d.amount = d.amountOriginal = amount;
		d.source = source;
		d.target = target;
		d.evaded = d.crit = false;
		d.valid = true;
		return d;
	}

	public M_Damage Clone()
	{
		// Copies the current amount, so damage cut from 100 to 70 clones with amount and
		// amountOriginal both 70; addons and evaded are not copied.
		var dmg = M_Damage.Get(type, amount, source, target);
		dmg.crit = crit;
		return dmg;
	}

	public void Dispose()
	{
		// Guards against a second Dispose pushing the same instance onto the stack twice.
		if (!valid) return;

		valid = false;
		source = null;
		target = null;
		projectile = null;

		for (int i = 0; i < addons.Count; i++)
		{
			if (addons[i]?.IsFinished == false) Addon.Release(addons[i]);
		}

		addons.Clear();
		stack.Push(this);
	}

	public void BeforeModification() => ApplyAddons(DamageApplicationStage.BeforeModification);

	public void BeforeApplication() => ApplyAddons(DamageApplicationStage.BeforeApplication);

	public void AfterApplication() => ApplyAddons(DamageApplicationStage.After);

	private void ApplyAddons(DamageApplicationStage stage)
	{
		// Iterates backwards so that RemoveAt on a finished addon does not skip the next one.
		for (int i = addons.Count - 1; i >= 0; i--)
		{
			if (addons[i].stage == stage)
			{
				addons[i].Apply();
				if (addons[i].IsFinished) addons.RemoveAt(i);
			}
		}
	}

	public void AddAddon(IDamageAddon effect)
	{
		addons.Add(effect);
	}
}
