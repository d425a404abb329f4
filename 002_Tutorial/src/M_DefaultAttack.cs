/*
 * Default attack action adding a critical multiplier stored through its own static reactive
 * descriptor.
 */
using Newtonsoft.Json;

public class M_DefaultAttack : M_Action
{
	#region critical strike
	public float critMult
	{
		get => _critMult.Get(this);
		set => _critMult.Set(this, value);
	}

	public static ReactiveProperty<float> _critMult = new ReactiveProperty<float>();
	#endregion
}
