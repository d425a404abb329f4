/*
 * Drives a fly or dodge knockback over several updates. The first update plays the in-clip, then
 * the fight controller advances the knockback on each update, and the action ends once speed is no
 * longer positive.
 */
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class OnFlyKnockback : BTAction {

    public BBParameter<KnockbackType> type;

    private static readonly Dictionary<KnockbackType, string> inAnimNames = new Dictionary<KnockbackType, string>() {
        {KnockbackType.Fly, "knockback-fly-in"},
        {KnockbackType.Dodge, "dodge-in"}
    };
    
    private static readonly Dictionary<KnockbackType, string> outAnimNames = new Dictionary<KnockbackType, string>() {
        {KnockbackType.Fly, "knockback-fly-out"},
        {KnockbackType.Dodge, "dodge-out"}
    };
    
    protected override void OnUpdate() {
        var knockback = model.knockback;
        
        // isProcessedByBT makes sure the in-clip and In stage are set only once per knockback.
        if(!knockback.isProcessedByBT) {
            float time = view.animator.Play(inAnimNames[type.value]);
            model.animEndTime = (session.stage == SessionStage.Fight ? C_Fight.time : C_Session.time) + time;
            knockback.isProcessedByBT = true;
            knockback.stage = KnockbackStage.In;
        }

        // When this returns true, the out-clip replaces the current clip and its end time
        // overwrites animEndTime.
        if(model.fightController.ApplyFlyKnockback()) {
            float time = view.animator.Play(outAnimNames[type.value]);
            model.animEndTime = (session.stage == SessionStage.Fight ? C_Fight.time : C_Session.time) + time;
            knockback.stage = KnockbackStage.Out;
        }
        
        // Any positive speed keeps the action running on the next update.
        if(knockback.speed > 0) return;
        
        EndAction(true);
    }
}
