/*
 * Pooled effect addon that sets or clears the unit's Unrendered trait when applied, depending on
 * the public hidden flag, which the caller sets before Apply.
 */
using Newtonsoft.Json;

public class HideUnitAddon : EffectAddon<M_Effect>
{
    public static IAddon Get(M_Unit unit, M_Effect visualEffect)
    {
        var addon = Get<HideUnitAddon, IAddon>();
        ((HideUnitAddon)addon).Init(unit, visualEffect);

        return addon;
    }

    [JsonProperty] protected M_Unit unit;
    public bool hidden;

    public void Init(M_Unit unit, M_Effect effect)
    {
        this.unit = unit;
        Init(effect);
    }

    protected override void OnApply()
    {
        // The trait is toggled with bit masks, leaving the unit's other traits unchanged.
        if (hidden)
            unit.Set(M_Unit._traits, unit.traits | Traits.Unrendered);
        else
            unit.Set(M_Unit._traits, unit.traits & ~Traits.Unrendered);
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        unit = null;
    }
}
