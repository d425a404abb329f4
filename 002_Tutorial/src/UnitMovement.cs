using System;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

/// <summary>
/// Moves a unit along the path found for it, one step each frame at speed, turning its animator
/// toward the step, until the last point is reached. Searches go
/// through the Seeker on the same object; with the RVOController enabled the step comes from it.
/// </summary>
public class UnitMovement : MonoBehaviour
{
    /// <summary>
    /// Lifted while the graphs are rebuilt, so no unit is held back by nodes that are not scanned
    /// yet.
    /// </summary>
    public static bool constrainInsideGraphGlobal = true;

    public float radius = 0.5f;
    public float speed;
    /// <summary>
    /// A waypoint closer than this counts as passed, and the path's last point as reached.
    /// </summary>
    private const float pickNextWaypointDist = 1f;

    private Transform tr;
    private Seeker seeker;
    private RVOController rvo;
    private V_UnitAnimator animator;
    private V_Unit view;

    private ABPath path;
    private int waypoint;

    // The search in flight and the callback that frees its request when another search replaces
    // it (the Seeker drops the replaced path without calling back).
    private Path pending;
    private Action<CS_Paths.Request> pendingCancel;

    private bool reachedEndOfPath = true;

    private void Awake()
    {
        tr = transform;
        seeker = GetComponent<Seeker>();
        rvo = GetComponent<RVOController>();
        animator = GetComponent<V_UnitAnimator>();
        view = GetComponent<V_Unit>();
    }

    public ABPath SearchPath(Vector3 target, GraphMask mask, OnPathDelegate callback, Action<CS_Paths.Request> cancel, CS_Paths.Request request)
    {
        var p = ABPath.Construct(tr.position, target);
        StartSearch(p, callback, mask, cancel, request);
        return p;
    }

    public MultiTargetPath SearchMultiPath(Vector3[] targets, GraphMask mask, OnPathDelegate callback, Action<CS_Paths.Request> cancel, CS_Paths.Request request)
    {
        // Paths to every target are kept, so the requester can choose one with CS_Paths.ChoosePath.
        var p = MultiTargetPath.Construct(tr.position, targets, null);
        p.pathsForAll = true;
        StartSearch(p, callback, mask, cancel, request);
        return p;
    }

    private void StartSearch(Path p, OnPathDelegate callback, GraphMask mask, Action<CS_Paths.Request> cancel, CS_Paths.Request request)
    {
        if (pending != null && !pending.IsDone())
            pendingCancel?.Invoke(request);
        pending = p;
        pendingCancel = cancel;
        seeker.StartPath(p, callback, mask);
    }

    public void SetPath(ABPath _path)
    {
        if (_path == null || _path.error || _path.vectorPath == null || _path.vectorPath.Count == 0)
        {
            Stop();
            return;
        }
        path = _path;
        waypoint = 0;
        reachedEndOfPath = false;
    }

    public void Stop()
    {
        path = null;
        waypoint = 0;
        reachedEndOfPath = true;
    }

    /// <summary>
    /// Puts the unit at newPosition; with constrain, a position on a blocked node moves to the
    /// nearest walkable node of the unit's graph.
    /// </summary>
    public void Teleport(Vector3 newPosition, bool clearPath = true, bool constrain = false)
    {
        if (clearPath)
            Stop();
        if (constrain)
        {
            var graph = Graph();
            var node = graph?.GetNearest(newPosition, NNConstraint.None).node;
            if (node != null && !node.Walkable)
            {
                var walkable = graph.GetNearest(newPosition, NNConstraint.Default).node;
                if (walkable != null)
                {
                    var z = newPosition.z;
                    newPosition = (Vector3)walkable.position;
                    newPosition.z = z;
                }
            }
        }
        tr.position = newPosition;
        waypoint = path == null ? 0 : NearestWaypoint(newPosition);
    }

    private void Update()
    {
        if (path == null || reachedEndOfPath)
            return;

        var points = path.vectorPath;
        var pos = tr.position;
        var sqrPick = pickNextWaypointDist * pickNextWaypointDist;
        while (waypoint < points.Count - 1 && Flat(points[waypoint] - pos).sqrMagnitude <= sqrPick)
            waypoint++;

        var target = points[waypoint];
        target.z = pos.z;
        if (waypoint == points.Count - 1 && Flat(target - pos).sqrMagnitude <= sqrPick)
        {
            tr.position = target;
            Stop();
            return;
        }

        Vector3 delta;
        if (rvo != null && rvo.enabled)
        {
            rvo.SetTarget(target, speed, speed);
            delta = rvo.CalculateMovementDelta(pos, Time.deltaTime);
        }
        else
            delta = Vector3.MoveTowards(pos, target, speed * Time.deltaTime) - pos;
        delta.z = 0;
        if (delta.sqrMagnitude <= 0f)
            return;

        var next = pos + delta;
        if (constrainInsideGraphGlobal && !IsWalkable(next))
        {
            // Slides along a blocked edge on one axis when the other is free.
            next = pos + new Vector3(delta.x, 0f, 0f);
            if (!IsWalkable(next))
                next = pos + new Vector3(0f, delta.y, 0f);
            if (!IsWalkable(next))
                return;
        }

        tr.position = next;
        if (animator != null)
            animator.SetDirection(next - pos);
    }

    private bool IsWalkable(Vector3 position)
    {
        var node = Graph()?.GetNearest(position, NNConstraint.None).node;
        return node == null || node.Walkable;
    }

    /// <summary>
    /// The graph sized for the unit: graphs 0 to 2 serve cell sizes 1 to 3.
    /// </summary>
    private NavGraph Graph()
    {
        var graphs = CS_Paths.graphs;
        if (graphs == null || graphs.Length == 0)
            return null;
        var cellSize = view != null && view.model != null ? view.model.cellSize : 1;
        return graphs[Mathf.Clamp(cellSize, 1, graphs.Length) - 1];
    }

    private int NearestWaypoint(Vector3 position)
    {
        var best = 0;
        var bestDistance = float.PositiveInfinity;
        for (var i = 0; i < path.vectorPath.Count; i++)
        {
            var d = Flat(path.vectorPath[i] - position).sqrMagnitude;
            if (d < bestDistance)
            {
                bestDistance = d;
                best = i;
            }
        }
        return best;
    }

    private static Vector3 Flat(Vector3 v) => new Vector3(v.x, v.y, 0f);
}
