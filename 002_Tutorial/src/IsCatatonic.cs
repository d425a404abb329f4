/*
 * Condition true when the unit has the Catatonic trait.
 */
using ParadoxNotion.Design;

[Category("Units/Panic")]
public class IsCatatonic : BTCondition {

    protected override bool OnCheck() {
        if(model.traits.Has(Traits.Catatonic)) return true;
        return false;
    }
}
