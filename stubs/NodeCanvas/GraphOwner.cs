// Stand-in for NodeCanvas' graph owners: the components that run a graph on their game object (the agent) with
// their blackboard. A started owner in NormalUpdate/LateUpdate mode is ticked by the frame loop
// (UnityPlayer.OnUpdate/OnLateUpdate); in Manual mode only by UpdateBehaviour()/Tick().
using System;
using NodeCanvas.Framework;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.StateMachines;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class GraphOwner : MonoBehaviour
    {
        public enum EnableAction
        {
            EnableBehaviour,
            DoNothing,
        }

        public enum DisableAction
        {
            DisableBehaviour,
            PauseBehaviour,
            DoNothing,
        }

        public enum FirstActivation
        {
            OnEnable,
            OnStart,
            Async,
        }

        public FirstActivation firstActivation = FirstActivation.OnEnable;
        public EnableAction enableAction = EnableAction.EnableBehaviour;
        public DisableAction disableAction = DisableAction.DisableBehaviour;
        public Graph.UpdateMode updateMode = Graph.UpdateMode.NormalUpdate;
        public bool preInitializeSubGraphs;

        // Stand-in only: the graph file (a path under Assets/, see GraphLoader.cs) loaded in Awake when no graph is
        // assigned, e.g. "Graphs/RootNavigator".
        public string graphAsset;

        IBlackboard _blackboard;
        // Runtime state, not copied by Instantiate.
        [NonSerialized] Graph instance;
        [NonSerialized] bool enableCalled;

        public abstract Graph graph { get; set; }
        public abstract Type graphType { get; }

        public IBlackboard blackboard
        {
            get => _blackboard;
            set
            {
                _blackboard = value;
                if (instance != null && !instance.isRunning)
                    instance.blackboard = value;
            }
        }

        public bool isRunning => graph != null && graph.isRunning;

        // Replaces the assigned graph asset by its runtime copy bound to this owner's blackboard.
        public void Initialize()
        {
            if (graph == null && !string.IsNullOrEmpty(graphAsset))
                graph = Graph.Load(graphAsset, graphType);
            if (graph == null)
                return;
            if (instance != graph)
            {
                instance = graph.Clone();
                graph = instance;
            }
            if (_blackboard == null)
                _blackboard = GetComponent<Blackboard>();
            if (!instance.isRunning)
                instance.blackboard = _blackboard;
            if (preInitializeSubGraphs)
                foreach (var subTree in instance.GetAllNodesOfType<SubTree>())
                    subTree.CheckInstance();
        }

        public void StartBehaviour() => StartBehaviour(updateMode, null);

        public void StartBehaviour(Graph.UpdateMode mode, Action<bool> callback = null)
        {
            Initialize();
            if (graph == null)
                return;
            updateMode = mode;
            if (!graph.isRunning)
                OnBeforeStart();
            graph.StartGraph(this, _blackboard, mode, callback);
        }

        protected virtual void OnBeforeStart()
        {
        }

        public void StopBehaviour(bool success = true)
        {
            graph?.Stop(success);
        }

        public void PauseBehaviour()
        {
            graph?.Pause();
        }

        public void RestartBehaviour()
        {
            StopBehaviour();
            StartBehaviour();
        }

        // One update of the running graph (what the frame loop does in NormalUpdate mode).
        public void UpdateBehaviour()
        {
            graph?.UpdateGraph();
        }

        protected virtual void Awake()
        {
            Initialize();
        }

        protected virtual void OnEnable()
        {
            if ((firstActivation == FirstActivation.OnEnable || enableCalled) && enableAction == EnableAction.EnableBehaviour)
                StartBehaviour();
            enableCalled = true;
        }

        protected virtual void Start()
        {
            if (firstActivation == FirstActivation.OnStart && !isRunning)
                StartBehaviour();
        }

        protected virtual void OnDisable()
        {
            if (disableAction == DisableAction.DisableBehaviour)
                StopBehaviour();
            else if (disableAction == DisableAction.PauseBehaviour)
                PauseBehaviour();
        }

        protected virtual void OnDestroy()
        {
            StopBehaviour();
        }
    }

    public abstract class GraphOwner<T> : GraphOwner where T : Graph
    {
        public T behaviour;

        public override Graph graph
        {
            get => behaviour;
            set => behaviour = (T)value;
        }

        public override Type graphType => typeof(T);
    }
}

namespace NodeCanvas.BehaviourTrees
{
    public class BehaviourTreeOwner : GraphOwner<BehaviourTree>
    {
        // Applied to the tree when it starts: start again after the root finishes; seconds between frame-loop ticks.
        public bool repeat = true;
        public float updateInterval;

        protected override void OnBeforeStart()
        {
            behaviour.repeat = repeat;
            behaviour.updateInterval = updateInterval;
        }

        // One manual tick; starts the tree first when it is not running.
        public Status Tick()
        {
            if (behaviour == null)
                return Status.Optional;
            if (!isRunning)
                StartBehaviour();
            UpdateBehaviour();
            return behaviour.rootStatus;
        }
    }
}

namespace NodeCanvas.StateMachines
{
    public class FSMOwner : GraphOwner<FSM>
    {
        public string currentStateName => behaviour?.currentStateName;

        public IState GetCurrentState(bool includeSubFSMs = true) => behaviour?.currentState;
    }
}
