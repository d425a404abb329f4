/*
 * Pooled addon tied to one damage event of a passive skill; subclasses supply the application
 * stage and the action. It counts as finished only after OnRelease has run and the base flag is
 * set.
 */
using Newtonsoft.Json;

public abstract class PassiveSkillDamageAddon<TSkill> : Addon, IDamageAddon where TSkill : M_PassiveSkill
{
    public static IDamageAddon Get<T>(TSkill model, M_Unit unit, M_Damage damage) where T : PassiveSkillDamageAddon<TSkill>, new()
    {
        var addon = Get<T, IDamageAddon>();
        ((T)addon).Init(model, unit, damage);

        return addon;
    }

    private bool _released = false;

    [JsonProperty] protected TSkill model;
    [JsonProperty] protected M_Unit unit;
    [JsonProperty] protected M_Damage damage;

    public abstract DamageApplicationStage stage { get; }

    public override bool IsFinished => _released && base.IsFinished;

    /// <summary>
    /// The public parameterless constructor is needed by the pool's new() constraint and by Clone.
    /// </summary>
    public PassiveSkillDamageAddon() { }

    public override IAddon Clone()
    {
        var result = (PassiveSkillDamageAddon<TSkill>)base.Clone();
        result.model = model;
        result.unit = unit;
        result.damage = damage;

        return result;
    }

    public void Init(TSkill model, M_Unit unit, M_Damage damage)
    {
        this.model = model;
        this.unit = unit;
        // The damage is cloned, so later changes to the caller's object do not reach this addon.
        this.damage = damage.Clone();

        _released = false;
    }

    protected override void OnRelease()
    {
        model = null;
        unit = null;
        damage = null;

        _released = true;
    }
}
