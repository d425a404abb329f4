// Stand-in for NodeCanvas.Framework.Graph and Node: a graph asset (read from a data file, see GraphLoader.cs), its
// runtime instances (clones made by owners and SubTree nodes), and the ticking of running graphs by the frame loop.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract partial class Graph : ScriptableObject
    {
        public enum UpdateMode
        {
            NormalUpdate = 0,
            LateUpdate = 1,
            FixedUpdate = 2,
            Manual = 3,
        }

        static readonly List<Graph> updated = new List<Graph>();
        static readonly List<Graph> lateUpdated = new List<Graph>();
        static bool hooked;

        public List<Node> allNodes = new List<Node>();
        public Node primeNode;

        // The variables the graph file declares; its parent is the blackboard the graph is bound to.
        public BlackboardSource localBlackboard = new BlackboardSource();

        IBlackboard _blackboard;
        Action<bool> onFinish;

        // The file this graph was read from; instances are read again from it.
        internal JObject source;

        // The bound (owner's) blackboard, or the local one while unbound.
        public IBlackboard blackboard
        {
            get => _blackboard ?? localBlackboard;
            set
            {
                _blackboard = value;
                localBlackboard.parent = value;
            }
        }

        public Component agent { get; private set; }
        public bool isRunning { get; private set; }
        public bool isPaused { get; private set; }
        public float elapsedTime { get; private set; }
        public UpdateMode updateMode { get; private set; }

        // The runtime copy of this graph: read again from its file (or this graph when it has none).
        public Graph Clone()
        {
            if (source == null)
                return this;
            return FromJObject(source, name, folder);
        }

        public T AddNode<T>() where T : Node, new()
        {
            return (T)AddNode(new T());
        }

        public Node AddNode(Node node)
        {
            node.graph = this;
            allNodes.Add(node);
            if (primeNode == null)
                primeNode = node;
            return node;
        }

        public void ConnectNodes(Node sourceNode, Node targetNode, int indexToInsert = -1)
        {
            if (!allNodes.Contains(targetNode))
                AddNode(targetNode);
            var children = sourceNode.children;
            if (indexToInsert < 0 || indexToInsert > children.Count)
                children.Add(targetNode);
            else
                children.Insert(indexToInsert, targetNode);
        }

        public void UpdateNodeIDs(bool alsoReorderList)
        {
            if (alsoReorderList && primeNode != null)
            {
                var ordered = new List<Node>();
                Collect(primeNode, ordered);
                foreach (var node in allNodes)
                    if (!ordered.Contains(node))
                        ordered.Add(node);
                allNodes = ordered;
            }
            for (var i = 0; i < allNodes.Count; i++)
                allNodes[i].ID = i;
        }

        static void Collect(Node node, List<Node> into)
        {
            if (into.Contains(node))
                return;
            into.Add(node);
            foreach (var child in node.children)
                Collect(child, into);
        }

        public T GetNodeWithTag<T>(string tagName) where T : Node
        {
            foreach (var node in allNodes)
                if (node is T typed && node.tag == tagName)
                    return typed;
            return null;
        }

        public List<T> GetAllNodesOfType<T>() where T : Node
        {
            var list = new List<T>();
            foreach (var node in allNodes)
                if (node is T typed)
                    list.Add(typed);
            return list;
        }

        public void StartGraph(Component newAgent, IBlackboard parentBlackboard, UpdateMode mode, Action<bool> callback = null)
        {
            if (isRunning)
            {
                if (isPaused)
                    Resume();
                return;
            }
            agent = newAgent;
            blackboard = parentBlackboard;
            updateMode = mode;
            onFinish = callback;
            isRunning = true;
            isPaused = false;
            elapsedTime = 0f;
            if (mode != UpdateMode.Manual)
                Register(mode == UpdateMode.LateUpdate ? lateUpdated : updated);
            OnGraphStarted();
        }

        // One update of a running, unpaused graph (the frame loop calls it, or the owner in manual mode).
        public void UpdateGraph()
        {
            if (!isRunning || isPaused)
                return;
            elapsedTime += Time.deltaTime;
            OnGraphUpdate();
        }

        public void Stop(bool success = true)
        {
            if (!isRunning)
                return;
            isRunning = false;
            isPaused = false;
            updated.Remove(this);
            lateUpdated.Remove(this);
            OnGraphStoped();
            var callback = onFinish;
            onFinish = null;
            callback?.Invoke(success);
        }

        public void Pause()
        {
            if (!isRunning || isPaused)
                return;
            isPaused = true;
            foreach (var node in allNodes)
                foreach (var task in node.GetTasks())
                    (task as ActionTask)?.Pause();
        }

        public void Resume()
        {
            isPaused = false;
        }

        protected virtual void OnGraphStarted()
        {
        }

        protected virtual void OnGraphUpdate()
        {
        }

        protected virtual void OnGraphStoped()
        {
        }

        // The blackboard tasks run with: the local variables, falling back to the bound blackboard.
        internal IBlackboard taskBlackboard => localBlackboard;

        void Register(List<Graph> list)
        {
            if (!hooked)
            {
                hooked = true;
                UnityPlayer.OnUpdate += () => UpdateAll(updated);
                UnityPlayer.OnLateUpdate += () => UpdateAll(lateUpdated);
            }
            if (!list.Contains(this))
                list.Add(this);
        }

        static void UpdateAll(List<Graph> list)
        {
            if (list.Count == 0)
                return;
            foreach (var graph in list.ToArray())
            {
                // A graph whose owner was destroyed without stopping it is dropped.
                if (graph.agent == null)
                {
                    list.Remove(graph);
                    continue;
                }
                try
                {
                    graph.UpdateGraph();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public abstract class Node
    {
        internal readonly List<Node> children = new List<Node>();

        public Graph graph { get; internal set; }
        public int ID { get; set; }
        public string tag { get; set; }
        public string name { get; set; }
        public Status status { get; protected set; } = Status.Resting;

        public List<Node> GetChildNodes() => children;

        public Status Execute(Component agent, IBlackboard blackboard)
        {
            status = OnExecute(agent, blackboard);
            return status;
        }

        // Back to Resting: running tasks below are interrupted.
        public void Reset(bool recursively = true)
        {
            if (status == Status.Resting)
                return;
            OnReset();
            status = Status.Resting;
            if (recursively)
                foreach (var child in children)
                    child.Reset(true);
        }

        protected virtual Status OnExecute(Component agent, IBlackboard blackboard) => Status.Optional;

        protected virtual void OnReset()
        {
        }

        internal virtual IEnumerable<Task> GetTasks()
        {
            yield break;
        }

        public override string ToString() => string.IsNullOrEmpty(name) ? GetType().Name : name;
    }
}
