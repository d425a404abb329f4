/// <summary>
/// Effect carrying a text string; Clone copies it, and release clears it before the base cleanup
/// and pooling.
/// </summary>
public class M_TextBadgeEffect : M_Effect
{
    public string text;
    
    public override M_Effect Clone()
    {
        var effect = (M_TextBadgeEffect)base.Clone();
        effect.text = text;
        return effect;
    }
    
    
    protected override void OnRelease()
    {
        text = null;
        base.OnRelease();
    }
}
