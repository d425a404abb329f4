/*
 * Handles a push knockback: the first update plays "knockback-pushed", or idle if
 * overrideAttributes is set. The action succeeds in idle once ApplyPushKnockback returns true.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class OnPushKnockback : BTAction {

    protected override void OnUpdate() {
        // The flag keeps the opening clip from restarting on later updates.
        if(!model.knockback.isProcessedByBT) {
            if(model.knockback.overrideAttributes) view.animator.Play("idle");
            else view.animator.Play("knockback-pushed");
            model.knockback.isProcessedByBT = true;
        }

        if(model.fightController.ApplyPushKnockback()) {
            view.animator.Play("idle");
            EndAction(true);
        }
    }
}
