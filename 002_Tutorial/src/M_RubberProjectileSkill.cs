/// <summary>
/// Passive skill model with a float damageReduction and an integer reboundCount, both held in
/// static reactive properties read per instance.
/// </summary>
public class M_RubberProjectileSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _damageReduction = new ReactiveProperty<float>();

	public float damageReduction 
	{
		get => _damageReduction.Get(this);
        set => _damageReduction.Set(this, value);
    }

	public static ReactiveProperty<int> _reboundCount = new ReactiveProperty<int>();

	public int reboundCount 
	{
		get => _reboundCount.Get(this);
        set => _reboundCount.Set(this, value);
    }
}
