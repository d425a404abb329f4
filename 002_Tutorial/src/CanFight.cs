/*
 * Condition true only when the unit has none of the Hidden, Disabled or Stunned traits.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class CanFight : BTCondition {

    protected override bool OnCheck() {
        if(!model.traits.HasAny(Traits.Hidden | Traits.Disabled | Traits.Stunned)) return true;
        return false;
    }
}
