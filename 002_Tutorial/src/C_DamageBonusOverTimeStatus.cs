/*
 * Raises or lowers damage on each tick, either by compounding damageMult by value percent or by
 * adding value to bonusDamage. ApplyStatus saves the starting value, and RemoveStatus runs the
 * base removal and then restores it.
 */
using UnityEngine;

public class C_DamageBonusOverTimeStatus : C_BonusOverTimeStatus<M_DamageBonusOverTimeStatus> {
	protected override string Name => "DamageBonusOverTime";
	protected override Stat   Stat => Stat.Damage;

	protected C_DamageBonusOverTimeStatus() : base() {}
	
	protected override void ApplyStatus() {
		base.ApplyStatus();
		_model.originalValue = _model.percentage ? _model.unit.damageMult : _model.unit.bonusDamage;
	}

	protected override void RemoveStatus() {
		base.RemoveStatus();
		
		if (_model.percentage) {
			_model.unit.damageMult = _model.originalValue;
		} else {
			_model.unit.bonusDamage = _model.originalValue;
		}
		_model.unit.Commit();
	}

	protected override void Tick() {
		if (_model.percentage) {
			// Example: value -50 halves damageMult on each tick, giving 0.5 and then 0.25.
			_model.unit.damageMult *= (1f + _model.value / 100f);

			if (Mathf.Approximately(_model.unit.damageMult, 1f)) {
				_model.unit.damageMult = 1f;
			}
			
			M_Unit._damageMult.ReportChanges(_model.unit);
			
		} else {
			_model.unit.bonusDamage += _model.value;
			M_Unit._bonusDamage.ReportChanges(_model.unit);
		}
	}
}
