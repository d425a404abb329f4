/*
 * Passive-skill counterpart of the active skill effect addon. It keeps the skill model and owning
 * unit next to the visual effect, copies them on Clone and clears them when released.
 */
using Newtonsoft.Json;

public abstract class PassiveSkillEffectAddon<TSkill, TEffect> : EffectAddon<TEffect> 
    where TSkill : M_PassiveSkill 
    where TEffect : M_Effect
{
    [JsonProperty] protected TSkill model;
    [JsonProperty] protected M_Unit unit;

    public static IAddon Get<T>(TSkill model, M_Unit unit, TEffect visualEffect) where T : PassiveSkillEffectAddon<TSkill, TEffect>, new()
    {
        var addon = Get<T, IAddon>();
        ((T)addon).Init(model, unit, visualEffect);

        return addon;
    }

    public override IAddon Clone()
    {
        var result = (PassiveSkillEffectAddon<TSkill, TEffect>)base.Clone();
        result.model = model;
        result.unit = unit;

        return result;
    }

    /// <summary>
    /// Model and unit are set before the base Init, so an OnInit override such as the rebound setup
    /// can read the model.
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
        model = null;
        unit = null;
    }
}
