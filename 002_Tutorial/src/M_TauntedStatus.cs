using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// An enemy taunted by one or more units: targets are the taunting units (links, not owned), which
/// become priority targets while within radius. tokens hold the targets' trait subscriptions; they
/// are not saved and are made again on restore.
/// </summary>
public class M_TauntedStatus : M_Status
{
    public static ModelPropertyList<M_Unit> _targets = new ModelPropertyList<M_Unit>() { link = true };

    public CList<M_Unit> targets
    {
        get => _targets.Get(this);
        set => _targets.Set(this, value);
    }

    public static ReactiveProperty<float> _radius = new ReactiveProperty<float>();

    public float radius
    {
        get => _radius.Get(this);
        set => _radius.Set(this, value);
    }

    [JsonIgnore]
    public List<SubscriptionToken> tokens;

    protected override void Release()
    {
        base.Release();
        // The controller unsubscribes the tokens and returns their list to the pool on dispose;
        // only the reference is dropped here, so a reused status claims a fresh list.
        targets.Clear();
        radius = 0f;
        tokens = null;
    }
}
