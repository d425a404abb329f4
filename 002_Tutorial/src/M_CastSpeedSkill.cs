/*
 * Passive skill model with a value, a flag saying whether that value is a percentage, and a
 * groupCast flag.
 */
using UnityEngine;

public class M_CastSpeedSkill : M_PassiveSkill
{
	/// <summary>
	/// Built with the argument true, unlike the other two properties here, which take none.
	/// </summary>
	public static ReactiveProperty<bool> _groupCast = new ReactiveProperty<bool>(true);

	public bool groupCast
	{
		get => _groupCast.Get(this);
        set => _groupCast.Set(this, value);
    }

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
