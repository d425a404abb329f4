/*
 * Data models for passive mutations, each extending M_PassiveSkillMutation. Critical strike,
 * rubber projectile and evasion pair single values with lists, using int for rebound counts.
 * Cooldown reduction, chance increase and cast speed instead store a value plus a percentage flag,
 * with no lists. Cast speed also has a groupCast flag that starts true, and RailProjectile
 * declares no data.
 */
using UnityEngine;

/// <summary>
/// Chance and mult are two independent pairs. Nothing here ties an entry in chances to the entry at
/// the same index in mults.
/// </summary>
public class M_CriticalStrikeMutation : M_PassiveSkillMutation
{
    public static ReactiveProperty<float> _chance = new ReactiveProperty<float>();
    public float chance
    {
        get => _chance.Get(this);
        set => _chance.Set(this, value);
    }
    public static ReactivePropertyList<float> _chances = new ReactivePropertyList<float>();
    public CList<float> chances
    {
        get => _chances.Get(this);
        set => _chances.Set(this, value);
    }

    public static ReactiveProperty<float> _mult = new ReactiveProperty<float>();
    public float mult
    {
        get => _mult.Get(this);
        set => _mult.Set(this, value);
    }
    public static ReactivePropertyList<float> _mults = new ReactivePropertyList<float>();
    public CList<float> mults
    {
        get => _mults.Get(this);
        set => _mults.Set(this, value);
    }
}

public class M_RubberProjectileMutation : M_PassiveSkillMutation
{
    public static ReactiveProperty<float> _damageReduction = new ReactiveProperty<float>();
    public float damageReduction
    {
        get => _damageReduction.Get(this);
        set => _damageReduction.Set(this, value);
    }
    
    public static ReactivePropertyList<float> _damageReductions = new ReactivePropertyList<float>();
    public CList<float> damageReductions
    {
        get => _damageReductions.Get(this);
        set => _damageReductions.Set(this, value);
    }

    /// <summary>
    /// Int, not float, so rebound counts are whole numbers in both the single value and the list,
    /// while damage reduction stays float.
    /// </summary>
    public static ReactiveProperty<int> _reboundCount = new ReactiveProperty<int>();
    public int reboundCount
    {
        get => _reboundCount.Get(this);
        set => _reboundCount.Set(this, value);
    }
    public static ReactivePropertyList<int> _reboundCounts = new ReactivePropertyList<int>();
    public CList<int> reboundCounts
    {
        get => _reboundCounts.Get(this);
        set => _reboundCounts.Set(this, value);
    }
}
/// <summary>
/// Empty body, so the mutation is identified by its type alone.
/// </summary>
public class M_RailProjectileMutation : M_PassiveSkillMutation
{

}
public class M_EvasionMutation : M_PassiveSkillMutation
{
    public static ReactivePropertyList<float> _chances = new ReactivePropertyList<float>();
    public CList<float> chances
    {
        get => _chances.Get(this);
        set => _chances.Set(this, value);
    }
    public static ReactiveProperty<float> _chance = new ReactiveProperty<float>();
    public float chance
    {
        get => _chance.Get(this);
        set => _chance.Set(this, value);
    }







}
public class M_CooldownReductionMutation : M_PassiveSkillMutation
{
    /// <summary>
    /// Holds a SkillType beside value and percentage. This class stores it but does not act on it.
    /// </summary>
    public static ReactiveProperty<SkillType> _skillType = new ReactiveProperty<SkillType>();
    public SkillType skillType
    {
        get => _skillType.Get(this);
        set => _skillType.Set(this, value);
    }

    public static ReactiveProperty<float> _value = new ReactiveProperty<float>();
    public float value
    {
        get => _value.Get(this);
        // Inside the setter, value is C#'s implicit setter parameter, not this property. The call
        // therefore stores the incoming number and does not recurse.
        set => _value.Set(this, value);
    }

    public static ReactiveProperty<bool> _percentage = new ReactiveProperty<bool>();
    /// <summary>
    /// The flag sits beside value and is not applied here. Readers of value need it to interpret
    /// the number as a percent or a flat amount.
    /// </summary>
    public bool percentage
    {
        get => _percentage.Get(this);
        set => _percentage.Set(this, value);
    }








}

/// <summary>
/// Same value-plus-flag shape as cooldown reduction, but without a skill type. Its _value and
/// _percentage statics are separate from that class's.
/// </summary>
public class M_ChanceIncreaseMutation : M_PassiveSkillMutation
{
    public static ReactiveProperty<float> _value = new ReactiveProperty<float>();
    public float value
    {
        get => _value.Get(this);
        set => _value.Set(this, value);
    }

    public static ReactiveProperty<bool> _percentage = new ReactiveProperty<bool>();
    public bool percentage
    {
        get => _percentage.Get(this);
        set => _percentage.Set(this, value);
    }








}

public class M_CastSpeedMutation : M_PassiveSkillMutation
{
    /// <summary>
    /// The constructor argument true and the DefaultValue(true) attribute state the same default.
    /// If one changes without the other, a serializer reading the attribute, such as
    /// Newtonsoft.Json with default-value handling, would treat as default a value that a fresh
    /// object does not hold.
    /// </summary>
    public static ReactiveProperty<bool> _groupCast = new ReactiveProperty<bool>(true);
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool groupCast
    {
        get => _groupCast.Get(this);
        set => _groupCast.Set(this, value);
    }
    /// <summary>
    /// As in the classes above, value inside the setter below is the incoming parameter, and
    /// percentage decides how callers read it.
    /// </summary>
    public static ReactiveProperty<float> _value = new ReactiveProperty<float>();
    public float value
    {
        get => _value.Get(this);
        set => _value.Set(this, value);
    }

    public static ReactiveProperty<bool> _percentage = new ReactiveProperty<bool>();
    public bool percentage
    {
        get => _percentage.Get(this);
        set => _percentage.Set(this, value);
    } 







}
