/*
 * Effect tracking a list of units. Clone takes its list from ListPool through Claim(units), and
 * release hands the list back before the base cleanup.
 */
using System.Collections.Generic;



public class M_SpiritLinkEffect : M_Effect
{
    public List<M_Unit> units;
    
    public override M_Effect Clone()
    {
        var effect = (M_SpiritLinkEffect)base.Clone();
        effect.units = ListPool<M_Unit>.Claim(units);
        return effect;
    }
    
    
    protected override void OnRelease()
    {
        ListPool<M_Unit>.Release(units);
        units = null;
        base.OnRelease();
    }
}
