/*
 * Condition for Novice units only: it plays "mepls" and returns true when the unit awaits or holds
 * an item and isn't running.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class IsAwaitingItem : BTCondition {
    
    protected override bool OnCheck() {
        if(model.classValue == Class.Novice) {
            if(!model.isAwaiting && model.item == null) return false;
            if(model.isRunning) return false;
            view.animator.Play("mepls");
            return true;
        }
        return false;
    }
}
