/// <summary>
/// Direct damage over time. In percentage mode a tick is a share of max health: damage 5 on 400 max
/// health deals 20.
/// </summary>
public class C_DyingDotStatus : C_DamageOverTimeStatus<M_DyingDotStatus>
{
	protected override string Name => "DyingDot";
	protected override string Icon => "exhausted";

	protected override DamageType DamageType => DamageType.Direct;

	protected override float Damage
	{
		get
		{
			if (!_model.percentage)
				return base.Damage;

			return _model.unit.totalMaxHealth * _model.damage / 100;
		}
	}

	protected C_DyingDotStatus() { }
}
