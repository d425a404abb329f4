/*
 * Passive skill model with one reactive float, percent, and no further state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_VampirismSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();

	public float percent 
	{
		get => _percent.Get(this);
        set => _percent.Set(this, value);
    }
}
