/// <summary>
/// Passive skill giving IProbable's chance, read and written through the float composite map.
/// </summary>
public class M_EvasionSkill : M_PassiveSkill, IProbable
{
	public static ReactiveProperty<float> _chance = new ReactiveProperty<float>() { triggerNativeValue = true };

	public float chance 
	{
		get => _floatComposites.GetValue(_chance);
		set => _floatComposites.SetValue(_chance, value);
	}
}
