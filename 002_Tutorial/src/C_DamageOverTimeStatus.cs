/// <summary>
/// Each tick deals the damage to the status owner with no source, as magical damage unless a
/// subclass overrides the type or amount. The damage object is disposed after it is applied.
/// </summary>
public abstract class C_DamageOverTimeStatus<TStatusModel> : C_OverTimeStatus<TStatusModel>
	where TStatusModel : M_DamageOverTimeStatus, new()
{
	protected override string Name => "DamageOverTime";

	protected virtual DamageType DamageType => DamageType.Magical;
	protected virtual float Damage => _model.damage;

	protected override void Tick()
		=> CS_Damage
			.Apply(
				M_Damage.Get(DamageType, Damage, source: null, target: _model.unit)
			)
			.Dispose();
}
