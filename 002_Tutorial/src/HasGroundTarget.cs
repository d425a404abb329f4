/*
 * Condition true whenever the unit's target is set, that is, not null.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class HasGroundTarget : BTCondition {

    protected override bool OnCheck() {
        if(model.target != null) return true;
        return false;
    }
}
