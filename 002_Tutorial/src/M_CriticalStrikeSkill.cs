/// <summary>
/// Passive skill with a chance and a multiplier that satisfies IProbable through its chance
/// property.
/// </summary>
public class M_CriticalStrikeSkill : M_PassiveSkill, IProbable
{
	public static ReactiveProperty<float> _chance = new ReactiveProperty<float>() { triggerNativeValue = true };

	public float chance 
	{
		// Reads through _floatComposites rather than _chance.Get, so compositions embedded on the
		// base class shape the value.
		get => _floatComposites.GetValue(_chance);
		set => _floatComposites.SetValue(_chance, value);
	}

	public static ReactiveProperty<float> _mult = new ReactiveProperty<float>();

	public float mult 
	{
		get => _mult.Get(this);
		set => _mult.Set(this, value);
	}
}
