/*
 * Pooled addon bound to a visual effect model. Get fills the effect after taking an instance from
 * the pool, and OnRelease clears it.
 */
using Newtonsoft.Json;

public abstract class EffectAddon<TEffectModel> : Addon, IEffectAddon where TEffectModel : M_Effect
{
    [JsonProperty] protected TEffectModel effect;

    public static IAddon Get<T>(TEffectModel visualEffect) where T : EffectAddon<TEffectModel>, new()
    {
        var addon = Get<T, IAddon>();
        ((T)addon).Init(visualEffect);

        return addon;
    }

    public override IAddon Clone()
    {
        var result = (EffectAddon<TEffectModel>)base.Clone();
        result.effect = effect;

        return result;
    }

    void IEffectAddon.Init(M_Effect effect) => Init((TEffectModel)effect);

    public void Init(TEffectModel effect)
    {
        // OnInit runs only when the addon had no effect yet, that is on first use or after
        // OnRelease, and not when Init replaces an existing effect.
        var wasNull = this.effect == null;
        this.effect = effect;

        if (wasNull)
            OnInit();
    }

    protected virtual void OnInit() { }

    protected override void OnRelease()
    {
        effect = default;
    }
}
