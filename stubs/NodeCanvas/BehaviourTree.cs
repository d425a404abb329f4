// Stand-in for NodeCanvas.BehaviourTrees: the behaviour tree graph and the node kinds the game's trees use.
// A tick runs the prime node; when the previous tick finished (not Running) the whole tree is reset first.
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    public class BehaviourTree : Graph
    {
        // Start again after the root finishes (otherwise the graph stops).
        public bool repeat = true;
        // Seconds between ticks when ticked by the frame loop; 0 ticks every update.
        public float updateInterval;

        float intervalCounter;

        public Status rootStatus { get; private set; } = Status.Resting;

        public BehaviourTree()
        {
        }

        // One tick of the tree (also used by SubTree nodes on their instances).
        public Status Tick(Component tickAgent, IBlackboard tickBlackboard)
        {
            if (primeNode == null)
                return rootStatus = Status.Optional;
            if (rootStatus != Status.Running)
                primeNode.Reset();
            rootStatus = primeNode.Execute(tickAgent, tickBlackboard);
            return rootStatus;
        }

        protected override void OnGraphStarted()
        {
            rootStatus = Status.Resting;
            intervalCounter = updateInterval;
        }

        protected override void OnGraphUpdate()
        {
            if (updateInterval > 0f)
            {
                intervalCounter += Time.deltaTime;
                if (intervalCounter < updateInterval)
                    return;
                intervalCounter = 0f;
            }
            if (Tick(agent, taskBlackboard) != Status.Running && !repeat)
                Stop(rootStatus == Status.Success);
        }

        protected override void OnGraphStoped()
        {
            primeNode?.Reset();
            rootStatus = Status.Resting;
        }
    }

    public abstract class BTNode : Node
    {
    }

    public abstract class BTComposite : BTNode
    {
    }

    public abstract class BTDecorator : BTNode
    {
        protected Node decoratedNode => children.Count > 0 ? children[0] : null;
    }

    // Runs its task: OnExecute/OnUpdate on the first tick, OnUpdate each later tick, until EndAction.
    public class ActionNode : BTNode
    {
        public ActionTask action;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (action == null)
                return Status.Optional;
            if (status == Status.Resting || status == Status.Running)
            {
                action.ownerSystem = graph;
                return action.Execute(agent, blackboard);
            }
            return status;
        }

        protected override void OnReset()
        {
            if (action == null)
                return;
            action.EndAction(null);
            action.ResetStatus();
        }

        internal override IEnumerable<Task> GetTasks()
        {
            if (action != null)
                yield return action;
        }
    }

    // Checks its condition each time it is reached.
    public class ConditionNode : BTNode
    {
        public ConditionTask condition;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (condition == null)
                return Status.Optional;
            condition.ownerSystem = graph;
            return condition.CheckOnce(agent, blackboard) ? Status.Success : Status.Failure;
        }

        internal override IEnumerable<Task> GetTasks()
        {
            if (condition != null)
                yield return condition;
        }
    }

    // Runs its children in order until one runs or returns the deciding status, and returns that; when none does,
    // the other status. Resumes a running child; when dynamic, re-evaluates the children before it each tick and
    // resets (interrupts) a lower-priority running child once a higher one runs or decides.
    public abstract class OrderedComposite : BTComposite
    {
        public bool dynamic;
        int lastRunningNodeIndex;
        readonly Status deciding, otherwise;

        protected OrderedComposite(Status deciding, Status otherwise)
        {
            this.deciding = deciding;
            this.otherwise = otherwise;
        }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            for (var i = dynamic ? 0 : lastRunningNodeIndex; i < children.Count; i++)
            {
                var childStatus = children[i].Execute(agent, blackboard);
                if (childStatus == Status.Running || childStatus == deciding)
                {
                    if (dynamic && i < lastRunningNodeIndex)
                        for (var j = i + 1; j < children.Count; j++)
                            children[j].Reset();
                    if (childStatus == Status.Running)
                        lastRunningNodeIndex = i;
                    return childStatus;
                }
            }
            return otherwise;
        }

        protected override void OnReset()
        {
            lastRunningNodeIndex = 0;
        }
    }

    // Succeeds with the first child that succeeds.
    public class Selector : OrderedComposite
    {
        /// <summary>
        /// Children always run in their listed order here. NodeCanvas's Selector also has a random
        /// option that shuffles the children.
        /// </summary>
        public Selector() : base(Status.Success, Status.Failure) { }
    }

    // Fails with the first child that fails.
    public class Sequencer : OrderedComposite
    {
        /// <summary>
        /// Children always run in their listed order here. NodeCanvas's Sequencer also has a random
        /// option that shuffles the children.
        /// </summary>
        public Sequencer() : base(Status.Failure, Status.Success) { }
    }

    public enum ParallelPolicy
    {
        FirstFailure,
        FirstSuccess,
        FirstSuccessOrFailure,
    }

    // Ticks every unfinished child; ends as the policy says (children still running are then reset).
    public class Parallel : BTComposite
    {
        public ParallelPolicy policy = ParallelPolicy.FirstFailure;
        public bool dynamic;
        readonly List<Node> finished = new List<Node>();

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            var result = Status.Resting;
            foreach (var child in children)
            {
                if (!dynamic && finished.Contains(child))
                    continue;
                var childStatus = child.Execute(agent, blackboard);
                if (result == Status.Resting)
                {
                    if (childStatus == Status.Failure && policy != ParallelPolicy.FirstSuccess)
                        result = Status.Failure;
                    else if (childStatus == Status.Success && policy != ParallelPolicy.FirstFailure)
                        result = Status.Success;
                }
                if (childStatus != Status.Running && !finished.Contains(child))
                    finished.Add(child);
            }
            if (result == Status.Resting && finished.Count == children.Count)
                result = policy == ParallelPolicy.FirstSuccess ? Status.Failure : Status.Success;
            if (result == Status.Resting)
                return Status.Running;
            foreach (var child in children)
                if (child.status == Status.Running)
                    child.Reset();
            return result;
        }

        protected override void OnReset()
        {
            finished.Clear();
        }
    }

    public class Inverter : BTDecorator
    {
        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (decoratedNode == null)
                return Status.Optional;
            var childStatus = decoratedNode.Execute(agent, blackboard);
            if (childStatus == Status.Success)
                return Status.Failure;
            if (childStatus == Status.Failure)
                return Status.Success;
            return childStatus;
        }
    }

    public class Repeater : BTDecorator
    {
        public enum RepeaterMode
        {
            RepeatTimes,
            RepeatUntil,
            RepeatForever,
        }

        public enum RepeatUntilStatus
        {
            Failure = 0,
            Success = 1,
        }

        public RepeaterMode repeaterMode = RepeaterMode.RepeatForever;
        public int repeatTimes = 1;
        public RepeatUntilStatus repeatUntilStatus = RepeatUntilStatus.Success;
        int currentIteration;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (decoratedNode == null)
                return Status.Optional;
            var childStatus = decoratedNode.Execute(agent, blackboard);
            if (childStatus == Status.Running)
                return Status.Running;
            switch (repeaterMode)
            {
                case RepeaterMode.RepeatTimes:
                    if (++currentIteration >= repeatTimes)
                        return childStatus;
                    break;
                case RepeaterMode.RepeatUntil:
                    if ((int)childStatus == (int)repeatUntilStatus)
                        return childStatus;
                    break;
            }
            decoratedNode.Reset();
            return Status.Running;
        }

        protected override void OnReset()
        {
            currentIteration = 0;
        }
    }

    // Runs its child while the condition holds: checked each tick when dynamic, else only when the child starts.
    public class ConditionalEvaluator : BTDecorator
    {
        public ConditionTask condition;
        public bool isDynamic;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (decoratedNode == null || condition == null)
                return Status.Optional;
            condition.ownerSystem = graph;
            if (isDynamic || status != Status.Running)
            {
                if (!condition.CheckOnce(agent, blackboard))
                {
                    decoratedNode.Reset();
                    return Status.Failure;
                }
            }
            return decoratedNode.Execute(agent, blackboard);
        }

        internal override IEnumerable<Task> GetTasks()
        {
            if (condition != null)
                yield return condition;
        }
    }

    // Runs a copy (currentInstance) of another tree as this node; the sub-tree's local blackboard falls back to this
    // tree's. variablesMap writes mapped values into the sub-tree's variables when it starts (canWrite) and reads them
    // back when it finishes or is interrupted (canRead).
    public class SubTree : BTNode
    {
        BehaviourTree _subGraph;

        public BehaviourTree subGraph
        {
            get => _subGraph;
            set
            {
                _subGraph = value;
                if (currentInstance != null && currentInstance.isRunning)
                    currentInstance.Stop(false);
                currentInstance = null;
            }
        }

        public BehaviourTree currentInstance { get; private set; }
        public List<BBMappingParameter> variablesMap;

        public BehaviourTree CheckInstance()
        {
            if (currentInstance == null && _subGraph != null)
                currentInstance = (BehaviourTree)_subGraph.Clone();
            return currentInstance;
        }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (_subGraph == null)
                return Status.Optional;
            var instance = CheckInstance();
            if (instance.primeNode == null)
                return Status.Optional;
            if (!instance.isRunning)
            {
                instance.StartGraph(agent, blackboard, Graph.UpdateMode.Manual);
                TryWriteMappedVariables();
            }
            var result = instance.Tick(agent, instance.taskBlackboard);
            if (result != Status.Running)
            {
                TryReadMappedVariables();
                instance.Stop(result == Status.Success);
            }
            return result;
        }

        protected override void OnReset()
        {
            if (currentInstance != null && currentInstance.isRunning)
            {
                currentInstance.Stop(false);
                TryReadMappedVariables();
            }
        }

        public void TryWriteMappedVariables()
        {
            if (variablesMap == null || currentInstance == null)
                return;
            foreach (var mapping in variablesMap)
            {
                if (!mapping.canWrite)
                    continue;
                if (mapping.useBlackboard && mapping.bb == null)
                    mapping.bb = graph.blackboard;
                if (currentInstance.localBlackboard.variables.TryGetValue(mapping.targetSubGraphVariableID ?? "", out var variable))
                    variable.value = mapping.value;
            }
        }

        public void TryReadMappedVariables()
        {
            if (variablesMap == null || currentInstance == null)
                return;
            foreach (var mapping in variablesMap)
            {
                if (!mapping.canRead)
                    continue;
                if (mapping.useBlackboard && mapping.bb == null)
                    mapping.bb = graph.blackboard;
                if (currentInstance.localBlackboard.variables.TryGetValue(mapping.targetSubGraphVariableID ?? "", out var variable))
                    mapping.value = variable.value;
            }
        }
    }
}
