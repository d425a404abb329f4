// Stand-in for A* Pathfinding Project's paths: Path, ABPath, MultiTargetPath and the traversal provider, with a real
// A* search over the grid graph the start point snaps to (chosen among the graphs of the path's graphMask).
// vectorPath holds the centres of the path's nodes (an ABPath's first and last point: the start and end points
// asked for, clamped into their nodes). Saves (Json.NET) keep only the points of a path.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState
    {
        NotCalculated = 0,
        Error = 1,
        Complete = 2,
        Partial = 3,
    }

    public enum PathState
    {
        Created = 0,
        PathQueue = 1,
        Processing = 2,
        ReturnQueue = 3,
        Returned = 4,
    }

    public interface ITraversalProvider
    {
        bool CanTraverse(Path path, GraphNode node);
        uint GetTraversalCost(Path path, GraphNode node);
    }

    public static class DefaultITraversalProvider
    {
        public static bool CanTraverse(Path path, GraphNode node)
        {
            return node.Walkable && ((path.enabledTags >> (int)node.Tag) & 1) != 0;
        }

        public static uint GetTraversalCost(Path path, GraphNode node)
        {
            // Only the node's own penalty counts here; the library's default provider also adds
            // the path's penalty for the node's tag.
            return node.Penalty;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Path
    {
        [JsonProperty] public List<Vector3> vectorPath;
        public List<GraphNode> path;
        public OnPathDelegate callback;
        public ITraversalProvider traversalProvider;
        public NNConstraint nnConstraint = NNConstraint.Default;
        public int enabledTags = -1;
        public float heuristicScale = 1f;

        [JsonProperty] public PathCompleteState CompleteState { get; protected set; }
        public PathState PipelineState { get; internal set; }
        public bool error => CompleteState == PathCompleteState.Error;
        public string errorLog { get; private set; } = "";
        public float duration { get; private set; }
        public int searchedNodes { get; protected set; }

        public GraphMask graphMask
        {
            get => nnConstraint.graphMask;
            set => nnConstraint.graphMask = value;
        }

        internal int queuedFrame;
        internal Seeker seeker;

        public bool IsDone() => PipelineState >= PathState.Returned;

        public void FailWithError(string msg)
        {
            CompleteState = PathCompleteState.Error;
            errorLog += msg;
        }

        // Paths are not pooled here; claiming only keeps the calls of the game valid.
        public void Claim(object o)
        {
        }

        public bool CanTraverse(GraphNode node)
        {
            return traversalProvider != null ? traversalProvider.CanTraverse(this, node) : DefaultITraversalProvider.CanTraverse(this, node);
        }

        public uint GetTraversalCost(GraphNode node)
        {
            return traversalProvider != null ? traversalProvider.GetTraversalCost(this, node) : DefaultITraversalProvider.GetTraversalCost(this, node);
        }

        internal void Process()
        {
            var started = DateTime.UtcNow;
            PipelineState = PathState.Processing;
            if (!error)
            {
                if (AstarPath.active == null)
                    FailWithError("No AstarPath object found in the scene.");
                else
                    Calculate(AstarPath.active);
            }
            if (!error && CompleteState == PathCompleteState.NotCalculated)
                CompleteState = PathCompleteState.Complete;
            duration = (float)(DateTime.UtcNow - started).TotalMilliseconds;
            // The state goes straight from Processing to Returned and the callbacks run inside
            // Process, so ReturnQueue is never set here. In the library, paths wait in its return
            // queue before their callbacks run.
            PipelineState = PathState.Returned;
            callback?.Invoke(this);
            seeker?.OnPathComplete(this);
        }

        protected abstract void Calculate(AstarPath astar);

        // The nearest node (over the graphs of the mask) that the constraint accepts and the path may traverse.
        protected GraphNode Nearest(AstarPath astar, Vector3 point)
        {
            GraphNode best = null;
            var bestDistance = float.PositiveInfinity;
            var graphs = astar.data.graphs;
            for (var i = 0; i < graphs.Length; i++)
            {
                if (graphs[i] == null || !nnConstraint.SuitableGraph(i, graphs[i]))
                    continue;
                // Distance is not limited here: any suitable node counts, however far away,
                // whereas the library, with constrainDistance set, rejects nodes beyond
                // AstarPath's maxNearestNodeDistance.
                var node = graphs[i].NearestNode(point, n => nnConstraint.Suitable(n) && CanTraverse(n), out var d);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = node;
                }
            }
            return best;
        }

        // A* from start (Dijkstra when heuristicTarget is null) until isTarget has accepted every target it needs
        // (it returns true when the search may stop). parents maps each reached node to the node it came from.
        protected Dictionary<GraphNode, GraphNode> Search(GraphNode start, Vector3? heuristicTarget, Func<GraphNode, bool> isTarget)
        {
            // Only grid graphs can be searched here, because a start node of another graph type
            // fails this cast; the library searches any graph type.
            var graph = (GridGraph)start.Graph;
            var parents = new Dictionary<GraphNode, GraphNode> { [start] = null };
            var costs = new Dictionary<GraphNode, long> { [start] = 0 };
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GridNode, long>();
            var goal = heuristicTarget.HasValue ? (Int3)heuristicTarget.Value : default;
            open.Enqueue((GridNode)start, 0);
            while (open.TryDequeue(out var current, out _))
            {
                if (!closed.Add(current))
                    continue;
                searchedNodes++;
                if (isTarget(current))
                    break;
                var currentCost = costs[current];
                graph.GetNeighbours(current, (next, stepCost) =>
                {
                    if (closed.Contains(next) || !CanTraverse(next))
                        return;
                    var cost = currentCost + stepCost + GetTraversalCost(next);
                    if (costs.TryGetValue(next, out var known) && known <= cost)
                        return;
                    costs[next] = cost;
                    parents[next] = current;
                    var h = heuristicTarget.HasValue ? (long)((next.position - goal).costMagnitude * heuristicScale) : 0L;
                    open.Enqueue(next, cost + h);
                });
            }
            return parents;
        }

        protected static void Trace(Dictionary<GraphNode, GraphNode> parents, GraphNode end, out List<GraphNode> nodes, out List<Vector3> points)
        {
            nodes = new List<GraphNode>();
            for (var node = end; node != null; node = parents[node])
                nodes.Add(node);
            nodes.Reverse();
            points = new List<Vector3>(nodes.Count);
            foreach (var node in nodes)
                points.Add((Vector3)node.position);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ABPath : Path
    {
        public GraphNode startNode;
        public GraphNode endNode;
        [JsonProperty] public Vector3 originalStartPoint;
        [JsonProperty] public Vector3 originalEndPoint;
        [JsonProperty] public Vector3 startPoint;
        [JsonProperty] public Vector3 endPoint;
        public bool calculatePartial;

        public ABPath()
        {
        }

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = new ABPath();
            p.Setup(start, end, callback);
            return p;
        }

        protected void Setup(Vector3 start, Vector3 end, OnPathDelegate callbackDelegate)
        {
            callback = callbackDelegate;
            originalStartPoint = startPoint = start;
            originalEndPoint = endPoint = end;
        }

        protected override void Calculate(AstarPath astar)
        {
            if (!FindStartNode(astar))
                return;
            endNode = NearestInStartGraph(astar, originalEndPoint);
            if (endNode == null)
            {
                FailWithError("Couldn't find a node close to the end point");
                return;
            }
            endPoint = (Vector3)endNode.position;
            // calculatePartial only skips this check. When the end is unreachable, the search
            // below fails, so a path is never Partial here, unlike the library, which then returns
            // a path to the reachable node closest to the target.
            if (startNode.Area != endNode.Area && !calculatePartial)
            {
                FailWithError("There is no valid path to the target");
                return;
            }
            var parents = Search(startNode, endPoint, node => node == endNode);
            if (!parents.ContainsKey(endNode))
            {
                FailWithError("Searched all reachable nodes, but could not find target.");
                return;
            }
            Trace(parents, endNode, out path, out vectorPath);
            // As the Seeker's start-end modifier (ClosestOnNode): the path starts and ends at the points asked for,
            // within their nodes.
            vectorPath[0] = ClosestOnNode(startNode, originalStartPoint);
            vectorPath[vectorPath.Count - 1] = ClosestOnNode(endNode, originalEndPoint);
        }

        // The node nearest the start point (a failure when there is none), and the start point moved onto it.
        protected bool FindStartNode(AstarPath astar)
        {
            startNode = Nearest(astar, originalStartPoint);
            if (startNode == null)
            {
                FailWithError("Couldn't find a node close to the start point");
                return false;
            }
            startPoint = (Vector3)startNode.position;
            return true;
        }

        // The node nearest the point in the start node's graph.
        protected GraphNode NearestInStartGraph(AstarPath astar, Vector3 point)
        {
            var saved = nnConstraint.graphMask;
            nnConstraint.graphMask = GraphMask.FromGraph(startNode.Graph);
            var node = Nearest(astar, point);
            nnConstraint.graphMask = saved;
            return node;
        }

        static Vector3 ClosestOnNode(GraphNode node, Vector3 point)
        {
            var center = (Vector3)node.position;
            var half = node.Graph is GridGraph grid ? grid.nodeSize / 2f : 0f;
            return new Vector3(Mathf.Clamp(point.x, center.x - half, center.x + half), Mathf.Clamp(point.y, center.y - half, center.y + half), center.z);
        }
    }

    // Paths from one start to several targets; with pathsForAll every reachable target gets its path
    // (nodePaths/vectorPaths, null for the unreachable ones), else only the nearest one (chosenTarget).
    [JsonObject(MemberSerialization.OptIn)]
    public class MultiTargetPath : ABPath
    {
        public OnPathDelegate[] callbacks;
        public Vector3[] targetPoints;
        public Vector3[] originalTargetPoints;
        public GraphNode[] targetNodes;
        public bool[] targetsFound;
        public List<GraphNode>[] nodePaths;
        public List<Vector3>[] vectorPaths;
        public bool pathsForAll = true;
        public int chosenTarget = -1;

        public MultiTargetPath()
        {
        }

        public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbackDelegates, OnPathDelegate callback = null)
        {
            var p = new MultiTargetPath();
            // The caller's array may be reused for the next request: the path keeps its own copy.
            p.Setup(start, targets[0], callback);
            p.callbacks = callbackDelegates;
            p.originalTargetPoints = (Vector3[])targets.Clone();
            p.targetPoints = (Vector3[])targets.Clone();
            return p;
        }

        protected override void Calculate(AstarPath astar)
        {
            var count = targetPoints.Length;
            targetNodes = new GraphNode[count];
            targetsFound = new bool[count];
            nodePaths = new List<GraphNode>[count];
            vectorPaths = new List<Vector3>[count];
            if (!FindStartNode(astar))
                return;
            var remaining = 0;
            for (var i = 0; i < count; i++)
            {
                targetNodes[i] = NearestInStartGraph(astar, originalTargetPoints[i]);
                if (targetNodes[i] == null)
                    continue;
                targetPoints[i] = (Vector3)targetNodes[i].position;
                if (targetNodes[i].Area == startNode.Area)
                    remaining++;
            }
            if (remaining == 0)
            {
                FailWithError("No target is reachable");
                return;
            }
            var targets = new HashSet<GraphNode>();
            foreach (var node in targetNodes)
                if (node != null)
                    targets.Add(node);
            var found = 0;
            GraphNode cheapest = null;
            var parents = Search(startNode, null, node =>
            {
                if (!targets.Contains(node))
                    return false;
                cheapest ??= node;
                found++;
                return !pathsForAll || found >= targets.Count;
            });
            for (var i = 0; i < count; i++)
            {
                if (targetNodes[i] == null || !parents.ContainsKey(targetNodes[i]))
                    continue;
                targetsFound[i] = true;
                Trace(parents, targetNodes[i], out nodePaths[i], out vectorPaths[i]);
                if (chosenTarget < 0 && targetNodes[i] == cheapest)
                    chosenTarget = i;
            }
            if (chosenTarget < 0)
            {
                FailWithError("Searched all reachable nodes, but could not find any target.");
                return;
            }
            if (!pathsForAll)
            {
                for (var i = 0; i < count; i++)
                    if (i != chosenTarget)
                    {
                        nodePaths[i] = null;
                        vectorPaths[i] = null;
                        targetsFound[i] = false;
                    }
            }
            path = nodePaths[chosenTarget];
            vectorPath = vectorPaths[chosenTarget];
            endNode = targetNodes[chosenTarget];
            endPoint = targetPoints[chosenTarget];
            originalEndPoint = originalTargetPoints[chosenTarget];
            if (callbacks != null)
                for (var i = 0; i < count && i < callbacks.Length; i++)
                    if (targetsFound[i])
                        callbacks[i]?.Invoke(this);
        }
    }
}
