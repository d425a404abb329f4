/// <summary>
/// Stuns the unit by setting the Stunned trait flag while active, clears the flag on removal, and
/// shows the stun effect prefab.
/// </summary>
public class C_StunStatus : C_Status<M_StunStatus>
{
	protected override string Name => "Stunned";
	protected override string Icon => "stun";
	protected override string EffectAddress => "Effects/Prefabs/stun";

	protected C_StunStatus() { }

	protected override void ApplyStatus() => _model.unit.traits |= Traits.Stunned;

	protected override void RemoveStatus() => _model.unit.traits &= ~Traits.Stunned;
}
