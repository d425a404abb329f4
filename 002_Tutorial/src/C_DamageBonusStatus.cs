/*
 * Raises a unit's damage either by a percentage of damageMult or by a flat bonusDamage, and undoes
 * the same choice on removal. Both apply and remove commit the unit right after the change.
 */
using UnityEngine;

public class C_DamageBonusStatus : C_StatBonusStatus<M_DamageBonusStatus>
{
	protected override string Name => "DamageBonus";
	protected override Stat Stat => Stat.Damage;

	protected override string Icon => _model.value >= 0 ? "attack" : "minus-attack";

	protected C_DamageBonusStatus() { }

	protected override void ApplyStatus()
	{
		if (_model.percentage)
		{
			_model.unit.damageMult *= 1 + _model.value / 100;
			// Clears float drift so an apply followed by a remove leaves exactly 1, e.g.
			// 1.25/1.25.
			if (Mathf.Approximately(_model.unit.damageMult, 1))
				_model.unit.damageMult = 1;
		}
		else
			_model.unit.bonusDamage += _model.value;

		_model.unit.Commit();
	}

	protected override void RemoveStatus()
	{
		if (_model.percentage)
		{
			_model.unit.damageMult /= 1 + _model.value / 100;
			if (Mathf.Approximately(_model.unit.damageMult, 1))
				_model.unit.damageMult = 1;
		}
		else
			_model.unit.bonusDamage -= _model.value;

		_model.unit.Commit();
	}
}
