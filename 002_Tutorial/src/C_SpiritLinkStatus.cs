/*
 * Spreads part of each hit on the unit across its linked units. While applied, it listens to the
 * fight controller's after-armor and after-resistance events. Each hit sends damage times share as
 * direct damage, from the same source, to every other linked unit, and cuts the hit by that
 * amount.
 */
using MEC;
using MEC.Extensions;

public class C_SpiritLinkStatus : C_Status<M_SpiritLinkStatus>
{
	protected override string Name => "SpiritLink";
	protected override string Icon => "spirit-link";
	protected override bool ApplyOnRestore => true;

	protected C_SpiritLinkStatus() { }

	protected override void Restore()
	{
		base.Restore();
		// Activation is delayed to the Update segment instead of running inside Restore.
		MECUtils.Delay(() => Activate(), Segment.Update, null);
	}

	protected override void ApplyStatus()
	{
		_model.unit.fightController.OnAfterArmorApplied += OnDamage;
		_model.unit.fightController.OnAfterResistanceApplied += OnDamage;
	}

	protected override void RemoveStatus()
	{
		// Removal also empties the link list, so a later apply starts with no links.
		_model.linkedUnits.Clear();

		_model.unit.fightController.OnAfterArmorApplied -= OnDamage;
		_model.unit.fightController.OnAfterResistanceApplied -= OnDamage;
	}

	private void OnDamage(M_Damage damage, M_Unit unit)
	{
		CList<M_Unit> linkedUnits = _model.linkedUnits;
		if (linkedUnits == null || linkedUnits.Count == 0)
			return;

		float shareDamage = damage.amount * _model.share;
		// Splits among all links except the hit unit: share 0.3 on 100 damage with three links
		// sends 15 to each of the other two and leaves 70.
		float share = shareDamage / (linkedUnits.Count - 1);

		for (int i = 0; i < linkedUnits.Count; i++)
			if (linkedUnits[i] != unit)
				CS_Damage
					.Apply(
						M_Damage.Get(DamageType.Direct, share, damage.source, linkedUnits[i])
					)
					.Dispose();

		damage.amount -= shareDamage;
	}
}
