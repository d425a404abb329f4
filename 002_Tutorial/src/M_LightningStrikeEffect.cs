/// <summary>
/// Effect carrying a damage value; Clone gives the copy its own cloned damage, and release disposes
/// and clears it before the base cleanup.
/// </summary>
public class M_LightningStrikeEffect : M_Effect
{
    public M_Damage damage;
    
    public override M_Effect Clone()
    {
        var effect = (M_LightningStrikeEffect)base.Clone();
        effect.damage = damage.Clone();
        return effect;
    }
    
    
    protected override void OnRelease()
    {
        damage?.Dispose();
        damage = null;
        base.OnRelease();
    }
}
