/// <summary>
/// Changes max mana by a percentage factor or a flat bonus through Set, then rescales current mana
/// to its old share. Removal divides or subtracts the same value. For example, 30 of 60 with +30
/// flat becomes 45 of 90.
/// </summary>
public class C_ManaBonusStatus : C_StatBonusStatus<M_ManaBonusStatus>
{
	protected override string Name => "ManaBonus";
	protected override Stat Stat => Stat.Mana;

	protected C_ManaBonusStatus() { }

	protected override void ApplyStatus()
	{
		var unit = _model.unit;
		// Keeps the mana fraction when max mana changes.
		float manaRatio = unit.mana / unit.totalMaxMana;

		if (_model.percentage)
			unit.Set(M_Unit._manaMult, unit.manaMult * (1 + _model.value / 100));
		else
			unit.Set(M_Unit._manaBonus, unit.manaBonus + _model.value);

		unit.mana = unit.totalMaxMana * manaRatio;
	}

	protected override void RemoveStatus()
	{
		var unit = _model.unit;
		float manaRatio = unit.mana / unit.totalMaxMana;

		if (_model.percentage)
			unit.Set(M_Unit._manaMult, unit.manaMult / (1 + _model.value / 100));
		else
			unit.Set(M_Unit._manaBonus, unit.manaBonus - _model.value);

		// Removal keeps the fraction too, so 45 of 90 goes back to 30 of 60.
		unit.mana = unit.totalMaxMana * manaRatio;
	}
}
