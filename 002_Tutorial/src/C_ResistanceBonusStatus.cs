/// <summary>
/// Adds the given percentage of the gap to full resistance, so +50% turns 0.2 into 0.6. Removal
/// solves that back: (0.6 - 0.5) / 0.5 = 0.2.
/// </summary>
public class C_ResistanceBonusStatus : C_StatBonusStatus<M_ResistanceBonusStatus>
{
	protected override string Name => "ResistanceBonus";
	protected override Stat Stat => Stat.Resistance;

	protected override string Icon => _model.value >= 0 ? "resistance" : "minus-resistance";

	protected C_ResistanceBonusStatus() { }

	protected override void ApplyStatus()
	{
		_model.unit.resistance += (1 - _model.unit.resistance) * _model.value / 100;
	}

	protected override void RemoveStatus()
	{
		_model.unit.resistance = (_model.unit.resistance - (_model.value / 100)) / (1 - (_model.value / 100));
	}
}
