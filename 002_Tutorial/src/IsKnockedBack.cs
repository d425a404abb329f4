/*
 * Condition true while the unit has a knockback. It also writes that knockback's type to the
 * blackboard parameter for later actions.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Units")]
public class IsKnockedBack : BTCondition {

    public BBParameter<KnockbackType> type;
    protected override bool OnCheck() {
        var knockback = model.knockback;

        if(knockback != null) {
            type.value = knockback.type;
            return true;
        }
        return false;
    }
}
