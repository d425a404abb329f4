/*
 * Multiplies the unit's damage multiplier by the model's mult through Set while active and divides
 * it back on removal. A mult of 2 doubles the multiplier and then halves it again.
 */
using MEC;
using UnityEngine;

public class C_SuperPunchStatus : C_Status<M_SuperPunchStatus>
{
	protected override string Name => "SuperPunch";
	protected override string Icon => "super-punch";
	protected override string EffectAddress => "Effects/Prefabs/super-punch";

	protected C_SuperPunchStatus() { }

	protected override void ApplyStatus() => _model.unit.Set(M_Unit._damageMult, _model.unit.damageMult * _model.mult);
	protected override void RemoveStatus() => _model.unit.Set(M_Unit._damageMult, _model.unit.damageMult / _model.mult);
}
