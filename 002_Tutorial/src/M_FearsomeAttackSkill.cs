/// <summary>
/// Passive skill with a duration whose percent also serves as IProbable's chance; the _percent
/// descriptor carries the alias "chance".
/// </summary>
public class M_FearsomeAttackSkill : M_PassiveSkill, IProbable
{
	public static ReactiveProperty<float> _percent = new ReactiveProperty<float>() { triggerNativeValue = true, Alias = "chance" };

	/// <summary>
	/// The explicit implementation forwards to percent, so both names share one composited value.
	/// </summary>
	float IProbable.chance 
	{ 
		get => percent;
		set => percent = value;
	}
	public float percent 
	{
		get => _floatComposites.GetValue(_percent);
		set => _floatComposites.SetValue(_percent, value);
	}

	public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();

	public float duration 
	{
		get => _duration.Get(this);
        set => _duration.Set(this, value);
    }
}
