/// <summary>
/// Adds the model value as flat bonus speed while active and subtracts it on removal; the
/// percentage flag isn't read.
/// </summary>
public class C_SpeedBonusStatus : C_StatBonusStatus<M_SpeedBonusStatus>
{
	protected override string Name => "SpeedBonus";
	protected override Stat Stat => Stat.Speed;

	protected override string Icon => _model.value >= 0 ? "ms" : "minus-ms";

	protected C_SpeedBonusStatus() { }

	protected override void ApplyStatus()
	{
		_model.unit.bonusSpeed += _model.value;
	}

	protected override void RemoveStatus()
	{
		_model.unit.bonusSpeed -= _model.value;
	}
}
