/*
 * Wraps A* pathfinding for units. Request objects, recycled through a static queue, start a
 * single-target or multi-target search on the unit's pathfinder. Each request tags its path with
 * the shared traversal provider, records the requesting unit in unitsByPath, then forwards the
 * result to the requester and recycles itself. nodeSets records which units occupy each graph
 * node; the traversal provider turns that into extra cost, and Modify uses it to trim path ends.
 * The request helpers index the masks that Init fills, so Init comes first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public static class CS_Paths
{
    public class Request
    {
        private static Queue<Request> requests = new Queue<Request>();
        /// <summary>
        /// One reusable point buffer per target count, so a request can have at most 255 targets.
        /// Each buffer is filled and then cloned before it is handed to the search.
        /// </summary>
        [ThreadStatic]
        private static Vector3[][] targetPointsDict = new Vector3[256][];

        private M_Unit unit;
        private Vector3 target;
        private float sqrTolerance;
        private bool valid;

        private List<M_Unit> targets;
        private IMultiPathRequester multiRequester;
        private IGroundPathRequester groundRequester;

        public static void Create(M_Unit unit, Vector3 target,
            IGroundPathRequester requester,
            float tolerance, GraphMask mask)
        {
            (requests.Count > 0 ? requests.Dequeue() : new Request()).Start(unit, target, requester, tolerance, mask);
        }

        public static void Create(M_Unit unit, List<M_Unit> targets,
            IMultiPathRequester requester,
            GraphMask mask)
        {
            (requests.Count > 0 ? requests.Dequeue() : new Request()).Start(unit, targets, requester, mask);
        }

        private void Start(M_Unit _unit, Vector3 _target,
            IGroundPathRequester requester,
            float _tolerance,
            GraphMask mask)
        {
            unit = _unit;
            target = _target;
            groundRequester = requester;
            sqrTolerance = _tolerance * _tolerance;
            valid = true;

            // The path is mapped to its unit so the traversal provider can leave that unit out of
            // node occupancy costs.
            var path = unit.view.pathfinder.SearchPath(target, mask, OnComplete, Cancel, this);
            path.traversalProvider = traversalProvider;
            unitsByPath[path] = unit;
        }

        private void Start(M_Unit _unit, List<M_Unit> _targets,
            IMultiPathRequester _requester,
            GraphMask mask)
        {
            unit = _unit;
            targets = _targets;
            multiRequester = _requester;

            var targetPoints = targetPointsDict[targets.Count];

            if (targetPoints == null)
            {
                targetPoints = new Vector3[targets.Count];
                targetPointsDict[targets.Count] = targetPoints;
            }

            for(int i = 0; i < targets.Count; i++)
            {
                targetPoints[i] = targets[i].view.tr.position;
            }

            valid = true;
            var mpath = unit.view.pathfinder.SearchMultiPath((Vector3[])targetPoints.Clone(), mask, OnMultiPathComplete, Cancel, this);
            mpath.traversalProvider = traversalProvider;
            unitsByPath[mpath] = unit;
        }

        /// <summary>
        /// A call that passes this request while it is still valid does nothing. Otherwise the
        /// pooled targets list is returned to ListPool, references are dropped, and the valid flag
        /// lets the request enter the queue only once.
        /// </summary>
        private void Cancel(Request req = null)
        {
            if(req == this && valid)
            {
                return;
            }

            if(targets != null)
            {
                ListPool<M_Unit>.Release(targets);
                targets = null;
            }

            unit = null;
            multiRequester = null;
            groundRequester = null;

            if (valid)
            {
                valid = false;
                requests.Enqueue(this);
            }
        }

        private void OnComplete(Path path)
        {
            // Results reach the requester only while the request is valid and the unit is neither
            // disposed nor dead. Errors whose log contains the script-cancel text are dropped. A
            // found path is reported only when the unit is farther away than the tolerance; for
            // example, a tolerance of 0.5 compares the squared distance against 0.25.
            if (valid && unit != null && !unit.disposed && !unit.dead)
            {
                if (path.error)
                {
                    if (!path.errorLog.Contains("Canceled by script"))
                        groundRequester.PathFailed();
                }
                else if (DistanceUtils.SqrDistance(unit, target) > sqrTolerance)
                    groundRequester.PathFound(path, unit);
            }

            // The parameterless Cancel always recycles the request once a result has been handled.
            Cancel();
        }

        private void OnMultiPathComplete(Path path)
        {
            if (valid && unit != null && !unit.disposed && !unit.dead)
            {
                if (path.error)
                {
                    if (!path.errorLog.Contains("Canceled by script"))
                        multiRequester.PathFailed();
                }
                else
                    multiRequester.PathFound((MultiTargetPath)path, targets);
            }

            Cancel();
        }
    }

    private static CustomTraversalProvider traversalProvider = new CustomTraversalProvider();
    private static GraphMask[] masks;

    public static Dictionary<GraphNode, HashSet<M_Unit>> nodeSets = new Dictionary<GraphNode, HashSet<M_Unit>>();
    public static Dictionary<Path, M_Unit> unitsByPath = new Dictionary<Path, M_Unit>();

    public static GridGraph[] graphs;
    public static AstarPath astar;

    public static void RequestGroundPath(M_Unit unit, Vector3 target, IGroundPathRequester requester, float tolerance)
    {
        Request.Create(unit, target, requester, tolerance, masks[unit.cellSize]);
    }

    public static void RequestPath(M_Unit unit, List<M_Unit> targets, IMultiPathRequester requester)
    {
        Request.Create(unit, targets, requester, masks[unit.cellSize]);
    }

    /// <summary>
    /// Copies the chosen target's vector path, node path, end node and points into the single-path
    /// fields, so the multi-target path can be followed like an ordinary path.
    /// </summary>
    public static void ChoosePath(MultiTargetPath multiPath, int index)
    {
        multiPath.vectorPath = multiPath.vectorPaths[index];
        multiPath.path = multiPath.nodePaths[index];
        multiPath.chosenTarget = index;
        multiPath.endNode = multiPath.targetNodes[index];
        multiPath.endPoint = multiPath.targetPoints[index];
        multiPath.originalEndPoint = multiPath.originalTargetPoints[index];
    }

    public static void Modify(List<Vector3> positions, List<GraphNode> nodes, M_Unit unit, M_Unit target)
    {
        HashSet<M_Unit> set;

        // Walks back from the last point, removing point i while node i - 1 is occupied by anyone
        // other than this unit alone. It stops at the first free node, or at one held only by this
        // unit, and never removes point 0.
        for(int i = positions.Count - 1; i >= 1; i--)
        {
            var node = nodes[i - 1];

            if (!nodeSets.TryGetValue(node, out set) || (set.Count == 1 && set.Contains(unit)))
                break;

            positions.RemoveAt(i);

            // The node list may be shorter than the point list, so a node is removed only when
            // index i exists in it.
            if (nodes.Count > i)
                nodes.RemoveAt(i);
        }
    }

    public static void Init()
    {
        astar = AstarPath.active;

        // The index is the unit cell size: 0 maps to an empty mask, and 1 to 3 map to the graph of
        // that footprint.
        masks = new GraphMask[4]
        {
            new GraphMask(0),
            GraphMask.FromGraphName("1x1"),
            GraphMask.FromGraphName("2x2"),
            GraphMask.FromGraphName("3x3"),
        };

        graphs = new GridGraph[3];

        for(int i = 0; i < graphs.Length; i++)
        {
            graphs[i] = (GridGraph)astar.graphs[i];
        }
    }

    public static void Clear()
    {
        unitsByPath.Clear();
    }

    public static void ResetNodeSets()
    {
        foreach(var set in nodeSets.Values)
        {
            HashSetPool<M_Unit>.Release(set);
        }

        nodeSets.Clear();
    }
}

public class CustomTraversalProvider : ITraversalProvider
{
    public bool CanTraverse(Path path, GraphNode node)
    {
        return node.Walkable;
    }

    public uint GetTraversalCost(Path path, GraphNode node)
    {
        // Each unit recorded on the node adds 15000, not counting the unit that requested this
        // path. Three occupants including the requester cost 30000.
        if(CS_Paths.nodeSets.TryGetValue(node, out var set) && set != null)
        {
            int total = set.Count;

            if (CS_Paths.unitsByPath.TryGetValue(path, out var unit) && set.Contains(unit))
                total--;

            return (uint)(15000 * total);
        }

        return 0u;
    }
}
