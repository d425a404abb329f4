/*
 * Status carrying a bonus for one Stat, made of a float value and a flag that marks it as a
 * percentage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_StatBonusStatus : M_Status
{
	public static ReactiveProperty<bool> _percentage = new ReactiveProperty<bool>();

	public bool percentage 
	{
		get => _percentage.Get(this);
        set => _percentage.Set(this, value);
    }

	public static ReactiveProperty<float> _value = new ReactiveProperty<float>();

	public float value 
	{
		get => _value.Get(this);
        set => _value.Set(this, value);
    }

	public static ReactiveProperty<Stat> _stat = new ReactiveProperty<Stat>();

	public Stat stat 
	{
		get => _stat.Get(this);
        set => _stat.Set(this, value);
    }

	/// <summary>
	/// Runs the base release first, then zeroes value and clears percentage; stat keeps its last
	/// value.
	/// </summary>
	protected override void Release()
	{
		base.Release();
		value = 0f;
		percentage = false;
	}
}
