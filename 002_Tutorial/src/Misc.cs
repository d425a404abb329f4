/*
 * Data models for assorted mutations. Each class extends M_Mutation and stores its values through
 * static descriptors, passing the instance. Several pair a single value with a list, such as
 * discount and discounts or percent and percents, and nothing here relates the two. Same-named
 * statics in different classes, such as _percent, are distinct objects.
 */
using UnityEngine;

public class M_DejaVuMutation : M_Mutation
{
    /// <summary>
    /// A plain string, not a reactive property, so it lives directly on the instance and
    /// Newtonsoft.Json writes it like any public field.
    /// </summary>
    public string savedData;
    public static ReactiveProperty<bool> _used = new ReactiveProperty<bool>();
    public bool used
    {
        get => _used.Get(this);
        set => _used.Set(this, value);
    }

}
/// <summary>
/// Unlike its neighbors, this uses int for both the single discount and the discount list.
/// </summary>
public class M_CheapRerollMutation : M_Mutation
{
    public static ReactivePropertyList<int> _discounts = new ReactivePropertyList<int>();
    public CList<int> discounts
    {
        get => _discounts.Get(this);
        set => _discounts.Set(this, value);
    }
    public static ReactiveProperty<int> _discount = new ReactiveProperty<int>();
    public int discount
    {
        get => _discount.Get(this);
        set => _discount.Set(this, value);
    }

}
public class M_HealAfterFightMutation : M_Mutation
{
    public static ReactivePropertyList<float> _percents = new ReactivePropertyList<float>();
    public CList<float> percents
    {
        get => _percents.Get(this);
        set => _percents.Set(this, value);
    }
    public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();
    public float percent
    {
        get => _percent.Get(this);
        set => _percent.Set(this, value);
    }
}
/// <summary>
/// Declares no data of its own, so the type alone distinguishes it from other mutations.
/// </summary>
public class M_BossVisionMutation : M_Mutation
{

}
public class M_ItemDiscountMutation : M_Mutation
{
    public static ReactivePropertyList<float> _percents = new ReactivePropertyList<float>();
    public CList<float> percents
    {
        get => _percents.Get(this);
        set => _percents.Set(this, value);
    }
    public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();
    public float percent
    {
        get => _percent.Get(this);
        set => _percent.Set(this, value);
    }
}
public class M_GetItemBackMutation : M_Mutation
{
    public static ReactivePropertyList<float> _percents = new ReactivePropertyList<float>();
    public CList<float> percents
    {
        get => _percents.Get(this);
        set => _percents.Set(this, value);
    }
    public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();
    public float percent
    {
        get => _percent.Get(this);
        set => _percent.Set(this, value);
    }
}

/// <summary>
/// The percentage flag is stored beside bonus and is not applied here. Code reading bonus needs it
/// to know how to interpret the number.
/// </summary>
public class M_StatBonusMutation : M_Mutation
{
    public static ReactiveProperty<Stat> _stat = new ReactiveProperty<Stat>();
    public Stat stat
    {
        get => _stat.Get(this);
        set => _stat.Set(this, value);
    }
    public static ReactivePropertyList<float> _bonuses = new ReactivePropertyList<float>();
    public CList<float> bonuses
    {
        get => _bonuses.Get(this);
        set => _bonuses.Set(this, value);
    }
    public static ReactiveProperty<float> _bonus = new ReactiveProperty<float>();
    public float bonus
    {
        get => _bonus.Get(this);
        set => _bonus.Set(this, value);
    }
    public static ReactiveProperty<bool> _percentage = new ReactiveProperty<bool>();
    public bool percentage
    {
        get => _percentage.Get(this);
        set => _percentage.Set(this, value);
    }

}

/// <summary>
/// Carries only a single duration with no list, unlike most classes here.
/// </summary>
public class M_GlobalSilenceMutation : M_Mutation
{
    public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
    public float duration
    {
        get => _duration.Get(this);
        set => _duration.Set(this, value);
    }




}
