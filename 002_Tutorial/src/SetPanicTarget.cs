/*
 * Condition that returns whatever the action controller's SetTarget returns.
 */
using ParadoxNotion;
using ParadoxNotion.Design;

[Category("Units/Panic")]
public class SetPanicTarget : BTCondition {

    protected override bool OnCheck() {
        return action.controller.SetTarget();
    }
}
