/*
 * Passive skill model with two reactive floats, amount and accumulated, each read and written per
 * instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_FurySwipeSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _amount = new ReactiveProperty<float>();

	public float amount 
	{
		get => _amount.Get(this);
        set => _amount.Set(this, value);
    }

	public static ReactiveProperty<float> _accumulated = new ReactiveProperty<float>();

	public float accumulated 
	{
		get => _accumulated.Get(this);
        set => _accumulated.Set(this, value);
    }
}
