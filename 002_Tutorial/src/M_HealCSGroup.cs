/*
 * Heal skill group adding a single amount value stored per instance.
 */
using Newtonsoft.Json;

public class M_HealCSGroup : M_CSGroup
{
	public static ReactiveProperty<float> _amount = new ReactiveProperty<float>();

	public float amount
	{
		get => _amount.Get(this);
		set => _amount.Set(this, value);
	}
}
