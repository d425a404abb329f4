/*
 * Skill group that adds range, damage and radius values, each stored per instance through its own
 * static reactive descriptor.
 */
using Newtonsoft.Json;

public class M_BombCSGroup : M_CSGroup
{
	public static ReactiveProperty<float> _range = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _damage = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();

	public float range
	{
		get => _range.Get(this);
		set => _range.Set(this, value);
	}

	public float damage
	{
		get => _damage.Get(this);
		set => _damage.Set(this, value);
	}

	public float radius
	{
		get => _radius.Get(this);
		set => _radius.Set(this, value);
	}
}
