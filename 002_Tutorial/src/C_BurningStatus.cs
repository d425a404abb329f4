/// <summary>
/// Damage-over-time status with the burn icon and effect prefab, dealing magical damage.
/// </summary>
public class C_BurningStatus : C_DamageOverTimeStatus<M_BurningStatus>
{
	protected override string Name => "Burning";
	protected override string Icon => "burn";
	protected override string EffectAddress => "Effects/Prefabs/burn";

	protected C_BurningStatus() { }
}
