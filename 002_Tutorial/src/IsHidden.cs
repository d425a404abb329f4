/*
 * Condition true when the unit has the Hidden trait.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class IsHidden : BTCondition {

    protected override bool OnCheck() {
        if(model.traits.Has(Traits.Hidden)) return true;
        return false;
    }
}
