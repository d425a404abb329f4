/*
 * Evasion skill group adding a single chance value stored per instance.
 */
using Newtonsoft.Json;

public class M_EvasionCSGroup : M_CSGroup
{
	public static ReactiveProperty<float> _chance = new ReactiveProperty<float>();

	public float chance
	{
		get => _chance.Get(this);
		set => _chance.Set(this, value);
	}
}
