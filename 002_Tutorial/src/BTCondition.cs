using NodeCanvas.Framework;

/// <summary>
/// Base of the units' behaviour-tree conditions, bound like BTAction: the agent is the unit's
/// view, model its M_Unit, session the running session, and action the unit's action named by the
/// sub-tree's "actionName" variable (null in the base unit tree).
/// </summary>
public abstract class BTCondition : ConditionTask<V_Unit>
{
    protected V_Unit view;
    protected M_Unit model;
    protected M_Session session;
    protected M_Action action;

    protected override string OnInit()
    {
        view = agent;
        model = view.model;
        session = Global.Root.session;
        action = BTAction.FindAction(model, blackboard);
        return null;
    }
}
