/*
 * Behaviour-tree action that switches a unit still in the air after a knockback to its mid-air
 * clip and marks the knockback as in the Fly stage.
 */
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class AfterKnockbackFlyInAnimation : BTAction {

    public BBParameter<KnockbackType> type;
    
    /// <summary>
    /// A knockback type with no entry here throws on lookup.
    /// </summary>
    private static readonly Dictionary<KnockbackType, string> animNames = new Dictionary<KnockbackType, string>() {
        {KnockbackType.Fly, "knockback-fly"},
        {KnockbackType.Dodge, "dodge-fly"}
    };
    
    protected override void OnUpdate() {
        var knockback = model.knockback;

        // With no knockback, or once the unit fell, the action still succeeds.
        if(knockback != null && !knockback.fell) {
            view.animator.Play(animNames[type.value]);
            knockback.stage = KnockbackStage.Fly;
        }
        EndAction(true);
    }
}
