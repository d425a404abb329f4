/*
 * Passive skill model with two reactive floats, percent and radius, each read and written per
 * instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_SplashSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _percent = new ReactiveProperty<float>();

	public float percent 
	{
		get => _percent.Get(this);
        set => _percent.Set(this, value);
    }

	public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();

	public float radius 
	{
		get => _radius.Get(this);
        set => _radius.Set(this, value);
    }
}
