/*
 * Passive skill model with an amount, a flag saying whether it is a percentage, and the SkillType
 * the amount is tied to.
 */
using UnityEngine;

public class M_CooldownReductionSkill : M_PassiveSkill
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

    /// <summary>
    /// A single SkillType per instance, so one skill can target only one kind.
    /// </summary>
    public static ReactiveProperty<SkillType> _skillType = new ReactiveProperty<SkillType>();

	public SkillType skillType
	{
		get => _skillType.Get(this);
        set => _skillType.Set(this, value);
    }
}
