/// <summary>
/// Passive skill model with two float settings, damage and radius, each held in a static
/// ReactiveProperty read per instance.
/// </summary>
public class M_ExplodeSkill : M_PassiveSkill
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
}
