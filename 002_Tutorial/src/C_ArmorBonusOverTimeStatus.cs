/*
 * Raises or lowers armor on each tick, either by compounding armorMult by a percentage or by
 * adding value to bonusArmor. ApplyStatus records the starting value, and RemoveStatus restores
 * it, which undoes every tick at once.
 */
using UnityEngine;

public class C_ArmorBonusOverTimeStatus : C_BonusOverTimeStatus<M_ArmorBonusOverTimeStatus> {
	protected override string Name => "ArmorBonusOverTime";
	protected override Stat   Stat => Stat.Armor;
	protected C_ArmorBonusOverTimeStatus() : base() {}
	
	protected override void ApplyStatus() {
		base.ApplyStatus();
		_model.originalValue = _model.percentage ? _model.unit.armorMult : _model.unit.bonusArmor;
	}

	protected override void RemoveStatus() {
		if (_model.percentage) {
			_model.unit.armorMult = _model.originalValue;
		} else {
			_model.unit.bonusArmor = _model.originalValue;
		}
		_model.unit.Commit();
	}
	
	protected override void Tick() {
		if (_model.percentage) {
			// Ticks compound: value 10 means ×1.1 per tick, so two ticks from 1 give 1.21. A
			// result near 1 snaps to exactly 1.
			_model.unit.armorMult *= (1f + _model.value / 100f);

			if (Mathf.Approximately(_model.unit.armorMult, 1f)) {
				_model.unit.armorMult = 1f;
			}
			
			M_Unit._armorMult.ReportChanges(_model.unit);
			
		} else {
			_model.unit.bonusArmor += _model.value;
			M_Unit._bonusArmor.ReportChanges(_model.unit);
		}
	}
}
