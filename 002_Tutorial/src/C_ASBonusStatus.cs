/*
 * Scales a unit's attack-speed multiplier by a percentage while the status is applied and divides
 * it back out on removal. The non-generic class binds the generic one to the plain model. Other
 * statuses, such as the aura, reuse the same math with their own model type.
 */
using UnityEngine;

public class C_ASBonusStatus : C_ASBonusStatus<M_ASBonusStatus>
{
	protected C_ASBonusStatus() { }
}
public class C_ASBonusStatus<TStatusModel> : C_StatBonusStatus<TStatusModel> where TStatusModel : M_ASBonusStatus, new()
{
	protected override string Name => "ASBonus";
	protected override Stat Stat => Stat.AttackSpeed;

	protected override string Icon => _model.value >= 0 ? "as" : "minus-as";

	protected C_ASBonusStatus() { }

	// Multiplier held before a zero factor was applied, so removal can restore it.
	private float _multBeforeZero = 1;

	protected override void ApplyStatus()
	{
		// A value of -100 makes the factor exactly zero, and division can't reverse a zero factor,
		// so the old multiplier is kept here.
		if (1 + _model.value / 100 == 0)
			_multBeforeZero = _model.unit.asMult;
		_model.unit.asMult *= 1 + _model.value / 100;
		// Snaps float drift back to exactly 1, as after 1.1 then 1.1/1.1.
		if (Mathf.Approximately(_model.unit.asMult, 1))
			_model.unit.asMult = 1;
	}

	protected override void RemoveStatus()
	{
		if (1 + _model.value / 100 == 0)
			_model.unit.asMult = _multBeforeZero;
		else
			_model.unit.asMult /= 1 + _model.value / 100;
		if (Mathf.Approximately(_model.unit.asMult, 1))
			_model.unit.asMult = 1;
	}
}
