/*
 * Condition that idles the unit and returns true when it has no target or is within 3 units of it.
 * On arrival it also notifies the dungeon controller.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class ReachedTarget : BTCondition {

    protected override bool OnCheck() {
        if(model.target == null) {
            view.animator.Play("idle");
            model.isRunning = false;
            return true;
        }
        float distance = view.SqrDistance(model.target.Value);
        // A squared distance below 9 means an actual distance below 3.
        if(distance < 9) {
            model.dungeonController.ReachedTarget();
            view.animator.Play("idle");
            model.isRunning = false;
            model.tick = true;
            return true;
        }
        
        // Outside fights, within 12 units (144 squared), the rvo component is switched off.
        if(session.stage != SessionStage.Fight && distance < 144) view.rvo.enabled = false;
        return false;
    }
}
