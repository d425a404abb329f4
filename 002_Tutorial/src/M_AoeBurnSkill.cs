/*
 * Passive skill model with four settings: damage, radius, duration and ticks. Each is a shared
 * static ReactiveProperty descriptor that reads and writes per instance through Get(this) and
 * Set(this, value).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class M_AoeBurnSkill : M_PassiveSkill
{
	public static ReactiveProperty<float> _damage = new ReactiveProperty<float>();

	public float damage
	{
		get => _damage.Get(this);
        set => _damage.Set(this, value);
    }

	public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();

	public float radius
	{
		get => _radius.Get(this);
        set => _radius.Set(this, value);
    }

	public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();

	public float duration
	{
		get => _duration.Get(this);
        set => _duration.Set(this, value);
    }

	/// <summary>
	/// Integer, unlike the three float settings above.
	/// </summary>
	public static ReactiveProperty<int> _ticks = new ReactiveProperty<int>();

	public int ticks
	{
		get => _ticks.Get(this);
        set => _ticks.Set(this, value);
    }
}
