/// <summary>
/// Stat kinds such as damage, armor and health; IM_SciCastSkill holds one.
/// </summary>
public enum Stat {
	Damage,
	Armor,
	AttackSpeed,
	Health,
	Mana,
	Speed,
	Resistance
}
