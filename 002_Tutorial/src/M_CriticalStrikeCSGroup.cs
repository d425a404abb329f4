/*
 * Critical strike skill group adding a chance and a multiplier, each stored through a static
 * per-instance reactive descriptor.
 */
using Newtonsoft.Json;

public class M_CriticalStrikeCSGroup : M_CSGroup
{
	public static ReactiveProperty<float> _chance = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _mult = new ReactiveProperty<float>();

	public float chance
	{
		get => _chance.Get(this);
		set => _chance.Set(this, value);
	}

	public float mult
	{
		get => _mult.Get(this);
		set => _mult.Set(this, value);
	}
}
