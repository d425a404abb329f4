/*
 * Active-skill models, one class per skill, each deriving from M_ActiveSkill and, apart from
 * M_AnimateSkill, implementing an IM_ interface. Tunable numbers such as damage, range, radius and
 * multipliers live in static reactive descriptors that each instance reads and writes by passing
 * itself, so every instance of a skill class shares one descriptor per property. A few members are
 * plain auto-properties instead, and these bypass the descriptors entirely.
 */
using System.Collections.Generic;
using UnityEngine;

#region Skills
public class M_AnimateSkill : M_ActiveSkill
{

}
public class M_BlinkAwaySkill : M_ActiveSkill, IM_BlinkAwaySkill
{
    public static ReactiveProperty<float> _radius = new();
    public float radius { get { return _radius.Get(this); } set { _radius.Set(this, value); } }
    /// <summary>
    /// targetPos and blinked are plain auto-properties, so unlike radius they are not routed
    /// through a static descriptor.
    /// </summary>
    public Vector3 targetPos { get; set; }
    public bool blinked { get; set; }
}

public class M_ChargeSkill : M_ActiveSkill, IM_ChargeSkill
{
    public static ReactiveProperty<float> _damage = new();
    public static ReactiveProperty<float> _currentSpeed = new();
    public float damage { get { return _damage.Get(this); } set { _damage.Set(this, value); } }
    public float currentSpeed { get { return _currentSpeed.Get(this); } set { _currentSpeed.Set(this, value); } }
    /// <summary>
    /// Starts as an empty set on each new instance. Because it is a HashSet, it holds each M_Unit
    /// at most once, so adding the same unit twice still leaves one entry.
    /// </summary>
    public HashSet<M_Unit> knockedUnits { get; set; } = new();
}

public class M_ClapSkill : M_ActiveSkill, IM_ClapSkill
{
    public static ReactiveProperty<float> _damage = new();
    public float damage { get { return _damage.Get(this); } set { _damage.Set(this, value); } }
}

public class M_DevourSkill : M_ActiveSkill, IM_DevourSkill
{
    public static ReactiveProperty<float> _fixedDamage = new();
    public static ReactiveProperty<float> _percentDamage = new();
    public static ReactiveProperty<float> _range = new();

    public float fixedDamage { get { return _fixedDamage.Get(this); } set { _fixedDamage.Set(this, value); } }
    public float percentDamage { get { return _percentDamage.Get(this); } set { _percentDamage.Set(this, value); } }
    public float range { get { return _range.Get(this); } set { _range.Set(this, value); } }
}

public class M_PanicSkill : M_ActiveSkill, IM_PanicSkill
{
    public static ReactiveProperty<float> _triggerRadius = new();
    public static ReactiveProperty<float> _tauntRadius = new();
    public static ReactiveProperty<float> _speedBonus = new();

    public float triggerRadius { get { return _triggerRadius.Get(this); } set { _triggerRadius.Set(this, value); } }
    public float tauntRadius { get { return _tauntRadius.Get(this); } set { _tauntRadius.Set(this, value); } }
    public float speedBonus { get { return _speedBonus.Get(this); } set { _speedBonus.Set(this, value); } }
}

public class M_ReduceStatAroundSkill : M_ActiveSkill, IM_ReduceArmorAroundSkill
{
    public static ReactiveProperty<Stat> _stat = new();
    public static ReactiveProperty<float> _amount = new();
    public static ReactiveProperty<bool> _percentage = new();

    /// <summary>
    /// The stat to change, the amount, and whether amount counts as a percentage are three separate
    /// reactive values. The skill reads all three together; none is derived from another.
    /// </summary>
    public Stat stat { get { return _stat.Get(this); } set { _stat.Set(this, value); } }
    public float amount { get { return _amount.Get(this); } set { _amount.Set(this, value); } }
    public bool percentage { get { return _percentage.Get(this); } set { _percentage.Set(this, value); } }
}

public class M_SciCastSkill : M_ActiveSkill, IM_SciCastSkill
{
    /// <summary>
    /// Nested two-value enum. castType and stat below are plain auto-properties rather than
    /// descriptor-backed, so changing them bypasses the reactive descriptors.
    /// </summary>
    public enum CastType { Buff, Debuff }
    public CastType castType { get; set; }
    public Stat stat { get; set; }
    /// <summary>
    /// One declaration creates six descriptors. The buff and debuff values for damage, armor and as
    /// are kept apart, so setting a buff value leaves the matching debuff value untouched.
    /// </summary>
    public static ReactiveProperty<float> _damageBuff = new(), _armorBuff = new(), _asBuff = new(), _damageDebuff = new(), _armorDebuff = new(), _asDebuff = new();
    public float damageBuff { get { return _damageBuff.Get(this); } set { _damageBuff.Set(this, value); } }
    public float armorBuff { get { return _armorBuff.Get(this); } set { _armorBuff.Set(this, value); } }
    public float asBuff { get { return _asBuff.Get(this); } set { _asBuff.Set(this, value); } }

    public float damageDebuff { get { return _damageDebuff.Get(this); } set { _damageDebuff.Set(this, value); } }
    public float armorDebuff { get { return _armorDebuff.Get(this); } set { _armorDebuff.Set(this, value); } }
    public float asDebuff { get { return _asDebuff.Get(this); } set { _asDebuff.Set(this, value); } }
}

public class M_StunSkill : M_ActiveSkill, IM_StunSkill
{
    public static ReactiveProperty<float> _range = new();
    public float range { get { return _range.Get(this); } set { _range.Set(this, value); } }
}

public class M_SuperPunchSkill : M_ActiveSkill, IM_SuperPunchSkill
{
    /// <summary>
    /// mult and isActive are independent reactive values, and nothing in this class ties isActive
    /// to mult.
    /// </summary>
    public static ReactiveProperty<float> _mult = new();
    public static ReactiveProperty<bool> _isActive = new();
    public float mult { get { return _mult.Get(this); } set { _mult.Set(this, value); } }
    public bool isActive { get { return _isActive.Get(this); } set { _isActive.Set(this, value); } }
}
#endregion
