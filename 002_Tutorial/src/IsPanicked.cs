/*
 * Condition true when the unit has the Fearful trait.
 */
using ParadoxNotion.Design;

[Category("Units/Panic")]
public class IsPanicked : BTCondition {

    protected override bool OnCheck() {
        if(model.traits.Has(Traits.Fearful)) return true;
        return false;
    }
}
