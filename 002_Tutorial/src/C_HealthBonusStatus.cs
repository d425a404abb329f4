/// <summary>
/// Changes max health by a percentage factor or a flat bonus, and keeps current health at the same
/// fraction of the new maximum. Each method records health over total max, changes the stat through
/// Set, and rescales health. For example, 50 of 100 becomes 60 of 120 after +20%, and returns to 50
/// of 100 on removal.
/// </summary>
public class C_HealthBonusStatus : C_StatBonusStatus<M_HealthBonusStatus>
{
	protected override string Name => "HealthBonus";
	protected override Stat Stat => Stat.Health;

	protected C_HealthBonusStatus() { }

	protected override void ApplyStatus()
	{
		var unit = _model.unit;
		float hpMult = unit.health / unit.totalMaxHealth;

		if (_model.percentage)
			unit.Set(M_Unit._healthMult, unit.healthMult * (1 + _model.value / 100));
		else
			unit.Set(M_Unit._healthBonus, unit.healthBonus + _model.value);

		unit.health = unit.totalMaxHealth * hpMult;
	}

	protected override void RemoveStatus()
	{
		var unit = _model.unit;
		float hpMult = unit.health / unit.totalMaxHealth;

		if (_model.percentage)
			unit.Set(M_Unit._healthMult, unit.healthMult / (1 + _model.value / 100));
		else
			unit.Set(M_Unit._healthBonus, unit.healthBonus - _model.value);

		unit.health = unit.totalMaxHealth * hpMult;
	}
}
