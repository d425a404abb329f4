/// <summary>
/// Pooled effect that adds a creation time and an enabled flag; Clone copies both, and release
/// clears the flag before the base cleanup and pooling.
/// </summary>
public class M_DelayedEffect : M_Effect
{
    public float creationTime;
    public bool isEnabled;


    public override M_Effect Clone()
    {
        var effect = (M_DelayedEffect)base.Clone();
        effect.creationTime = creationTime;
        effect.isEnabled = isEnabled;
        return effect;
    }
    
    
    protected override void OnRelease() {
        isEnabled = false; 
        base.OnRelease();
    }
}
