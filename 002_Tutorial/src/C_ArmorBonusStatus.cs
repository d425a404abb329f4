/*
 * Changes a unit's armor either as a percentage factor on armorMult or as a flat bonusArmor
 * amount, and reverses the same choice on removal. Removal must see the value and flag that apply
 * used, or a residue stays on the unit.
 */
using UnityEngine;

public class C_ArmorBonusStatus : C_StatBonusStatus<M_ArmorBonusStatus>
{
	protected override string Name => "ArmorBonus";
	protected override Stat Stat => Stat.Armor;

	protected override string Icon => _model.value >= 0 ? "armor" : "minus-armor";

	protected C_ArmorBonusStatus() { }

	protected override void ApplyStatus()
	{
		if (_model.percentage)
		{
			_model.unit.armorMult *= 1 + _model.value / 100;
			// Clears float drift so +20% gives 1.2, and 1.2/1.2 lands on exactly 1.
			if (Mathf.Approximately(_model.unit.armorMult, 1))
				_model.unit.armorMult = 1;
		}
		else
			_model.unit.bonusArmor += _model.value;
	}

	protected override void RemoveStatus()
	{
		if (_model.percentage)
		{
			_model.unit.armorMult /= 1 + _model.value / 100;
			if (Mathf.Approximately(_model.unit.armorMult, 1))
				_model.unit.armorMult = 1;
		}
		else
			_model.unit.bonusArmor -= _model.value;
	}
}
