/*
 * Passive skill model with a single value and a flag saying whether that value is a percentage.
 */
using UnityEngine;

public class M_ChanceIncreaseSkill : M_PassiveSkill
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
