/*
 * Pooled effect addon that also holds the active skill model and the unit it belongs to. Get takes
 * an instance from the shared pool and fills all three fields, Clone copies them, and OnRelease
 * clears them before the instance goes back to the pool.
 */
using Newtonsoft.Json;

public abstract class ActiveSkillEffectAddon<TSkill, TEffect> : EffectAddon<TEffect> where TSkill : class, IM_Action where TEffect : M_Effect
{
    [JsonProperty] protected TSkill model;
    [JsonProperty] protected M_Unit unit;

    public static IAddon Get<T>(TSkill model, M_Unit unit, TEffect visualEffect) where T : ActiveSkillEffectAddon<TSkill, TEffect>, new()
    {
        var effect = Get<T, IAddon>();
        ((T)effect).Init(model, unit, visualEffect);

        return effect;
    }

    public override IAddon Clone()
    {
        var result = (ActiveSkillEffectAddon<TSkill, TEffect>)base.Clone();
        result.model = model;
        result.unit = unit;

        return result;
    }

    /// <summary>
    /// Model and unit are stored before the base Init, so an OnInit override can already read them.
    /// </summary>
    public void Init(TSkill model, M_Unit unit, TEffect effect)
    {
        this.model = model;
        this.unit = unit;

        Init(effect);
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        model = default;
        unit = null;
    }
}
