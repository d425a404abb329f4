/*
 * Passive skill model with a single reactive float setting, amount.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_ManaBreakSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _amount = new ReactiveProperty<float>();

	public float amount 
	{
		get => _amount.Get(this);
        set => _amount.Set(this, value);
    }
}
