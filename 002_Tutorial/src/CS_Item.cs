/*
 * Adds an item's stat bonuses to a unit and takes them away again. Each nonzero stat on the item
 * is handled by its own pair of helpers. Every Remove helper recomputes the amount from the same
 * item and level and inverts its Apply counterpart, so RemoveBonus undoes ApplyBonus only when it
 * gets the level that was used when applying.
 */
using UnityEngine;

public static class CS_Item
{
    public static void ApplyBonus(M_Unit unit, M_Item item, int level)
    {
        if (item is null)
            return;

        if (item.damage != 0)
            ApplyAttack(unit, item, level);

        if (item.armor != 0)
            ApplyArmor(unit, item, level);

        if (item.health != 0)
            ApplyHealth(unit, item, level);

        if (item.attackSpeed != 0)
            ApplyAS(unit, item, level);

        if (item.speed != 0)
            ApplySpeed(unit, item, level);

        if (item.resistance != 0)
            ApplyResistance(unit, item, level);

        if (item.mana != 0)
            ApplyMana(unit, item, level);

        if (item.range != 0)
            ApplyRange(unit, item, level);
    }

    public static void RemoveBonus(M_Unit unit, M_Item item, int level)
    {
        if (item is null)
            return;

        if (item.damage != 0)
            RemoveAttack(unit, item, level);

        if (item.armor != 0)
            RemoveArmor(unit, item, level);

        if (item.health != 0)
            RemoveHealth(unit, item, level);

        if (item.attackSpeed != 0)
            RemoveAS(unit, item, level);

        if (item.speed != 0)
            RemoveSpeed(unit, item, level);

        if (item.resistance != 0)
            RemoveResistance(unit, item, level);

        if (item.mana != 0)
            RemoveMana(unit, item, level);

        if (item.range != 0)
            RemoveRange(unit, item, level);
    }

    /// <summary>
    /// Compounds the per-level percentage. Damage 10 with 10 per level at level 3 gives 10 * 1.1^2
    /// = 12.1; at level 1 the exponent is 0 and the base value is returned.
    /// </summary>
    private static float GetBonus(float value, float valuePerLevel, int level) => value * Mathf.Pow(1f + valuePerLevel / 100, level - 1);

    private static void ApplyAttack(M_Unit unit, M_Item item, int level) => unit.damage += GetBonus(item.damage, item.damagePerLevel, level);
    private static void RemoveAttack(M_Unit unit, M_Item item, int level) => unit.damage -= GetBonus(item.damage, item.damagePerLevel, level);

    private static void ApplyArmor(M_Unit unit, M_Item item, int level) => unit.armor += GetBonus(item.armor, item.armorPerLevel, level);
    private static void RemoveArmor(M_Unit unit, M_Item item, int level) => unit.armor -= GetBonus(item.armor, item.armorPerLevel, level);

    /// <summary>
    /// Keeps the health fraction. The ratio is read before the bonus changes, then the health bonus
    /// is committed and health is rescaled from totalMaxHealth, so a unit at 50 of 100 stays at
    /// half of its new maximum.
    /// </summary>
    private static void ApplyHealth(M_Unit unit, M_Item item, int level)
    {
        var ratio = unit.health / unit.totalMaxHealth;

        unit.healthBonus += GetBonus(item.health, item.healthPerLevel, level);

        unit.Commit(M_Unit._healthBonus);
        unit.health = unit.totalMaxHealth * ratio;
    }

    private static void RemoveHealth(M_Unit unit, M_Item item, int level)
    {
        var ratio = unit.health / unit.totalMaxHealth;

        unit.healthBonus -= GetBonus(item.health, item.healthPerLevel, level);

        unit.Commit(M_Unit._healthBonus);
        unit.health = unit.totalMaxHealth * ratio;
    }

    /// <summary>
    /// Same ratio-preserving rescale as health, applied to mana and the mana bonus.
    /// </summary>
    private static void ApplyMana(M_Unit unit, M_Item item, int level)
    {
        var ratio = unit.mana / unit.totalMaxMana;

        unit.manaBonus += GetBonus(item.mana, item.manaPerLevel, level);

        unit.Commit(M_Unit._manaBonus);
        unit.mana = unit.totalMaxMana * ratio;
    }

    private static void RemoveMana(M_Unit unit, M_Item item, int level)
    {
        var ratio = unit.mana / unit.totalMaxMana;

        unit.manaBonus -= GetBonus(item.mana, item.manaPerLevel, level);

        unit.Commit(M_Unit._manaBonus);
        unit.mana = unit.totalMaxMana * ratio;
    }

    /// <summary>
    /// Attack speed grows linearly with level and multiplies. 20 with 5 per level at level 3 gives
    /// a factor of 1 + 30/100 = 1.3. Removal divides by the same factor, so several bonuses can be
    /// removed in any order.
    /// </summary>
    private static void ApplyAS(M_Unit unit, M_Item item, int level) => unit.attackSpeed *= 1f + ((item.attackSpeed + item.attackSpeedPerLevel * (level - 1)) / 100f);
    private static void RemoveAS(M_Unit unit, M_Item item, int level) => unit.attackSpeed /= 1f + ((item.attackSpeed + item.attackSpeedPerLevel * (level - 1)) / 100f);

    /// <summary>
    /// The speed bonus is flat and ignores level.
    /// </summary>
    private static void ApplySpeed(M_Unit unit, M_Item item, int level) => unit.speed += item.speed;
    private static void RemoveSpeed(M_Unit unit, M_Item item, int level) => unit.speed -= item.speed;

    /// <summary>
    /// Stacks resistance as 1 - (1 - r)(1 - v): r of 0.2 with v of 0.5 gives 0.2 + 0.8 * 0.5 = 0.6.
    /// </summary>
    private static void ApplyResistance(M_Unit unit, M_Item item, int level)
    {
        float value = item.resistance + item.resistancePerLevel * (level - 1);
        unit.resistance = unit.resistance + (1f - unit.resistance) * value;
    }

    /// <summary>
    /// Inverse of ApplyResistance: (0.6 - 0.5) / (1 - 0.5) gives back 0.2.
    /// </summary>
    private static void RemoveResistance(M_Unit unit, M_Item item, int level)
    {
        float value = item.resistance + item.resistancePerLevel * (level - 1);
        unit.resistance = (unit.resistance - value) / (1f - value);
    }

    /// <summary>
    /// Range grows by a flat amount per level and is added to baseRange.
    /// </summary>
    private static void ApplyRange(M_Unit unit, M_Item item, int level) => unit.baseRange += item.range + item.rangePerLevel * (level - 1);
    private static void RemoveRange(M_Unit unit, M_Item item, int level) => unit.baseRange -= item.range + item.rangePerLevel * (level - 1);
}
