/*
 * Data models for combat mutations. Most extend M_PassiveSkillMutation, while Panic, Stun and
 * SuperPunch extend M_ActiveSkillMutation and so also carry its cooldown, mana cost and duration
 * values. Most classes pair a float with a float list, such as damage and damages or percent and
 * percents, and no class derives one from the other. Subclasses with empty bodies, the two explode
 * variants and SplashAround, reuse their parent's static descriptors, so they hold the same fields
 * under a different type.
 */
using UnityEngine;

/// <summary>
/// Damage and radius each come as a single value plus a list. The two lists are independent CLists,
/// and nothing keeps their lengths equal.
/// </summary>
public class M_ExplodeMutation : M_PassiveSkillMutation
{
    public static ReactivePropertyList<float> _damages = new ReactivePropertyList<float>();
    public CList<float> damages
    {
        get => _damages.Get(this);
        set => _damages.Set(this, value);
    }
    public static ReactiveProperty<float> _damage = new ReactiveProperty<float>();
    public float damage
    {
        get => _damage.Get(this);
        set => _damage.Set(this, value);
    }

    public static ReactivePropertyList<float> _radiuses = new ReactivePropertyList<float>();
    public CList<float> radiuses
    {
        get => _radiuses.Get(this);
        set => _radiuses.Set(this, value);
    }

    public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();
    public float radius
    {
        get => _radius.Get(this);
        set => _radius.Set(this, value);
    }


}
/// <summary>
/// Adds nothing to M_ExplodeMutation and reads its values through the inherited _damage, _damages,
/// _radius and _radiuses descriptors.
/// </summary>
public class M_ExplodeOnDeathMutation : M_ExplodeMutation
{

}
/// <summary>
/// Like the death variant, it adds no fields and differs from its parent only by type.
/// </summary>
public class M_ExplodeProjectileMutation : M_ExplodeMutation
{

}
/// <summary>
/// Its duration and durations are its own statics, unrelated to the duration on
/// M_ActiveSkillMutation, since this class derives from the passive base.
/// </summary>
public class M_FearsomeAttackMutation : M_PassiveSkillMutation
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
    public static ReactivePropertyList<float> _durations = new ReactivePropertyList<float>();
    public CList<float> durations
    {
        get => _durations.Get(this);
        set => _durations.Set(this, value);
    }
    public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
    public float duration
    {
        get => _duration.Get(this);
        set => _duration.Set(this, value);
    }
}
/// <summary>
/// Vampirism, reflection and splash each declare their own _percent and _percents, so changing one
/// class's descriptor does not affect the others.
/// </summary>
public class M_VampirismMutation : M_PassiveSkillMutation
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
public class M_ReflectionMutation : M_PassiveSkillMutation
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
/// FurySwipe and ManaBreak share the amount-plus-amounts shape but have separate descriptors. No
/// unit for amount is fixed here.
/// </summary>
public class M_FurySwipeMutation : M_PassiveSkillMutation
{
    public static ReactivePropertyList<float> _amounts = new ReactivePropertyList<float>();
    public CList<float> amounts
    {
        get => _amounts.Get(this);
        set => _amounts.Set(this, value);
    }
    public static ReactiveProperty<float> _amount = new ReactiveProperty<float>();
    public float amount
    {
        get => _amount.Get(this);
        set => _amount.Set(this, value);
    }
}
/// <summary>
/// Percent and radius are independent pairs. A radius change leaves percent untouched, and the
/// reverse holds too.
/// </summary>
public class M_SplashMutation : M_PassiveSkillMutation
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
    public static ReactivePropertyList<float> _radiuses = new ReactivePropertyList<float>();
    public CList<float> radiuses
    {
        get => _radiuses.Get(this);
        set => _radiuses.Set(this, value);
    }
    public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();
    public float radius
    {
        get => _radius.Get(this);
        set => _radius.Set(this, value);
    }
}
/// <summary>
/// Inherits percent, percents, radius and radiuses from M_SplashMutation without adding any, so the
/// type alone sets it apart.
/// </summary>
public class M_SplashAroundMutation : M_SplashMutation
{

}
public class M_ManaBreakMutation : M_PassiveSkillMutation
{
    public static ReactivePropertyList<float> _amounts = new ReactivePropertyList<float>();
    public CList<float> amounts
    {
        get => _amounts.Get(this);
        set => _amounts.Set(this, value);
    }
    public static ReactiveProperty<float> _amount = new ReactiveProperty<float>();
    public float amount
    {
        get => _amount.Get(this);
        set => _amount.Set(this, value);
    }
}
/// <summary>
/// Only single values here, with no lists. Cooldown, mana cost and duration, with their lists, come
/// from the active base.
/// </summary>
public class M_PanicMutation : M_ActiveSkillMutation
{
    public static ReactiveProperty<float> _triggerRadius = new ReactiveProperty<float>();
    public float triggerRadius
    {
        get => _triggerRadius.Get(this);
        set => _triggerRadius.Set(this, value);
    }

    public static ReactiveProperty<float> _tauntRadius = new ReactiveProperty<float>();
    public float tauntRadius
    {
        get => _tauntRadius.Get(this);
        set => _tauntRadius.Set(this, value);
    }

    public static ReactiveProperty<float> _speedBonus = new ReactiveProperty<float>();
    public float speedBonus
    {
        get => _speedBonus.Get(this);
        set => _speedBonus.Set(this, value);
    }
}
/// <summary>
/// Setting range does not touch ranges, since the two use separate descriptors.
/// </summary>
public class M_StunMutation : M_ActiveSkillMutation
{
    public static ReactiveProperty<float> _range = new ReactiveProperty<float>();
    public float range
    {
        get => _range.Get(this);
        set => _range.Set(this, value);
    }
    public static ReactivePropertyList<float> _ranges = new ReactivePropertyList<float>();
    public CList<float> ranges
    {
        get => _ranges.Get(this);
        set => _ranges.Set(this, value);
    }
}
/// <summary>
/// Declares mult and mults with the same names as M_CriticalStrikeMutation, but these statics
/// belong to this class, so the values are not shared.
/// </summary>
public class M_SuperPunchMutation : M_ActiveSkillMutation
{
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
