/// <summary>
/// The attack speed bonus with an aura visual.
/// </summary>
public class C_ASAuraStatus : C_ASBonusStatus<M_ASAuraStatus>
{
	protected override string EffectAddress => "Effects/Prefabs/as-aura";

	protected C_ASAuraStatus() { }
}
