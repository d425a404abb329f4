// Stand-in for NodeCanvas.StateMachines: a state machine of states that run action tasks on enter, on update and on
// exit, with transitions guarded by condition tasks.
// An update: the current state's still-running enter actions and its update actions are ticked, then the transitions
// of the "any state" and of the current state are checked in order; the first whose conditions all hold (a transition
// without conditions: once the state's enter actions have all finished) exits the state (running actions are
// interrupted, exit actions run) and enters the target, whose enter actions start at once. One transition per update.
// An "any state" transition to the current state exits and enters it again, unless dontRetriggerStates is set.
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
    public interface IState
    {
        string name { get; }
        string tag { get; }
    }

    public class FSM : Graph
    {
        public FSMState startState;
        public List<FSMState> states = new List<FSMState>();
        // Transitions checked from every state.
        public List<FSMTransition> anyStateTransitions = new List<FSMTransition>();
        public bool dontRetriggerStates;

        public FSMState currentState { get; private set; }
        public FSMState previousState { get; private set; }
        public string currentStateName => currentState?.name;

        public FSMState GetStateWithName(string stateName)
        {
            foreach (var state in states)
                if (state.name == stateName)
                    return state;
            return null;
        }

        public void EnterState(FSMState state)
        {
            if (currentState != null)
            {
                currentState.Exit(agent, taskBlackboard);
                previousState = currentState;
            }
            currentState = state;
            state?.Enter(agent, taskBlackboard);
        }

        protected override void OnGraphStarted()
        {
            previousState = null;
            EnterState(startState ?? (states.Count > 0 ? states[0] : null));
        }

        protected override void OnGraphUpdate()
        {
            if (currentState == null)
            {
                Stop(false);
                return;
            }
            currentState.Update(agent, taskBlackboard);
            foreach (var transition in anyStateTransitions)
            {
                if ((!dontRetriggerStates || transition.target != currentState) && transition.Check(currentState, agent, taskBlackboard))
                {
                    EnterState(transition.target);
                    return;
                }
            }
            foreach (var transition in currentState.transitions)
            {
                if (transition.Check(currentState, agent, taskBlackboard))
                {
                    EnterState(transition.target);
                    return;
                }
            }
        }

        protected override void OnGraphStoped()
        {
            EnterState(null);
        }
    }

    public class FSMState : Node, IState
    {
        public List<ActionTask> onEnter = new List<ActionTask>();
        public List<ActionTask> onUpdate = new List<ActionTask>();
        public List<ActionTask> onExit = new List<ActionTask>();
        public List<FSMTransition> transitions = new List<FSMTransition>();

        // True once every enter action has ended.
        public bool finished
        {
            get
            {
                foreach (var task in onEnter)
                    if (task.isRunning)
                        return false;
                return true;
            }
        }

        internal void Enter(Component agent, IBlackboard blackboard)
        {
            status = Status.Running;
            foreach (var task in onEnter)
                Run(task, agent, blackboard);
        }

        internal void Update(Component agent, IBlackboard blackboard)
        {
            foreach (var task in onEnter)
                if (task.isRunning)
                    Run(task, agent, blackboard);
            foreach (var task in onUpdate)
                Run(task, agent, blackboard);
        }

        internal void Exit(Component agent, IBlackboard blackboard)
        {
            foreach (var task in onEnter)
                task.EndAction(null);
            foreach (var task in onUpdate)
                task.EndAction(null);
            foreach (var task in onExit)
            {
                Run(task, agent, blackboard);
                task.EndAction(null);
            }
            status = Status.Resting;
        }

        void Run(ActionTask task, Component agent, IBlackboard blackboard)
        {
            task.ownerSystem = graph;
            task.Execute(agent, blackboard);
        }

        internal override IEnumerable<Task> GetTasks()
        {
            foreach (var task in onEnter)
                yield return task;
            foreach (var task in onUpdate)
                yield return task;
            foreach (var task in onExit)
                yield return task;
            foreach (var transition in transitions)
                foreach (var condition in transition.conditions)
                    yield return condition;
        }
    }

    public class FSMTransition
    {
        public FSMState target;
        public List<ConditionTask> conditions = new List<ConditionTask>();

        public bool Check(FSMState from, Component agent, IBlackboard blackboard)
        {
            if (conditions.Count == 0)
                return from.finished;
            foreach (var condition in conditions)
            {
                condition.ownerSystem = from.graph;
                if (!condition.CheckOnce(agent, blackboard))
                    return false;
            }
            return true;
        }
    }
}
