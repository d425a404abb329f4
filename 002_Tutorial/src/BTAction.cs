using NodeCanvas.Framework;

/// <summary>
/// Base of the units' behaviour-tree actions. The agent is the unit's view; OnInit takes from it
/// the unit model and the running session, and action, the unit's action whose sub-tree the task
/// runs in: C_Unit maps the sub-tree's "actionName" variable to the action's name. Tasks of the
/// base unit tree have no action, and action stays null there (also when the action is not of type
/// TAction).
/// </summary>
public abstract class BTAction<TAction> : ActionTask<V_Unit> where TAction : M_Action
{
    protected V_Unit view;
    protected M_Unit model;
    protected M_Session session;
    protected TAction action;

    protected override string OnInit()
    {
        view = agent;
        model = view.model;
        session = Global.Root.session;
        action = FindAction(model, blackboard) as TAction;
        return null;
    }

    /// <summary>
    /// The unit's action named by the blackboard's "actionName" variable, or null.
    /// </summary>
    internal static M_Action FindAction(M_Unit unit, IBlackboard blackboard)
    {
        var name = blackboard?.GetVariableValue<string>("actionName");
        if (unit == null || string.IsNullOrEmpty(name))
            return null;

        var actions = unit.actions;
        for (int i = 0; i < actions.Count; i++)
            if (actions[i].name == name)
                return actions[i];
        return null;
    }
}

/// <summary>
/// An action task whose action is the unit's action of any type.
/// </summary>
public abstract class BTAction : BTAction<M_Action>
{
}
