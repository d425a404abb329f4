/*
 * Fires a rail shot. It first flies like the default projectile toward its target, then keeps
 * going in a fixed direction until it leaves the camera view, hitting each enemy on the way once.
 * Each step raycasts the distance moved and queues enemies not yet hit in State.newTargets.
 * FindTargets hands those out and adds them to damagedTargets. An infinite deltaTime makes the
 * shot cover its full 640-unit range at once. Finish resets the state.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileRailStrategy : ProjectileDefaultStrategy<RailProjectileState>
{
    /// <summary>
    /// Shared by all rail projectiles; a single cast collects at most 25 hits.
    /// </summary>
    private static RaycastHit2D[] _hits = new RaycastHit2D[25];

    public Vector3 Direction
    {
        get => State.normalizedDirection;

        set => State.normalizedDirection = value.normalized;
    }

    protected override bool HasEndCondition
    {
        get
        {
            // Before the first target is passed, the shot ends the way the default strategy does.
            // Afterwards it ends only when its viewport position leaves the 0..1 range on either
            // axis.
            if (!State.firstTargetPassed)
                return base.HasEndCondition;

            Vector3 pos = MainCamera.Instance.camera.WorldToViewportPoint(_model.view.transform.position);
            return pos.x <= 0 || pos.y <= 0 || pos.x >= 1 || pos.y >= 1;
        }
    }

    protected override bool FindTargets(IList<M_Unit> targets)
    {
        bool result = false;

        if (!State.firstTargetPassed)
        {
            result = base.FindTargets(targets);
            if (result)
            {
                // The first target counts as damaged, so later raycasts skip it.
                State.damagedTargets.UnionWith(targets);
                State.normalizedDirection = Vector3.Normalize(_model.TargetPosition - _model.startPosition + _model.offset);
                State.firstTargetPassed = true;
            }

            return result;
        }

        // In max-range mode the whole remaining path is cast at once and the projectile is marked
        // finished.
        if (State.usingMaxRange)
        {
            CatchEnemies(640f);
            _model.finished = true;
        }

        if (State.newTargets.Count <= 0)
            return result;

        for (int i = 0; i < State.newTargets.Count; i++)
        {
            // Units already in targets are not added twice.
            if (!targets.Contains(State.newTargets[i]))
            {
                targets.Add(State.newTargets[i]);
                result = true;
            }
        }

        State.damagedTargets.UnionWith(State.newTargets);
        State.newTargets.Clear();

        return result;
    }

    protected override Vector3 GetNextPosition(float deltaTime)
    {
        // An infinite deltaTime selects max-range mode, which FindTargets also reads.
        State.usingMaxRange = float.IsPositiveInfinity(deltaTime);

        if (!State.firstTargetPassed)
        {
            Vector3 move = base.GetNextPosition(deltaTime);
            // If the target died mid-flight, the shot continues through its last position instead.
            if (_model.dead)
            {
                State.firstTargetPassed = true;
                State.normalizedDirection = Vector3.Normalize(_model.groundTarget + _model.offset - _model.startPosition);
            }

            return move;
        }

        float distance = State.usingMaxRange ? 640f : _model.currentSpeed * deltaTime;
        if (!State.usingMaxRange)
            CatchEnemies(distance);

        return State.normalizedDirection * distance;
    }

    protected void CatchEnemies(float range)
    {
        int hitCount = Physics2D.RaycastNonAlloc(_model.view.transform.position - _model.offset, State.normalizedDirection, _hits, range, V_Unit.unitsMask);
        for (int i = 0; i < hitCount && i < _hits.Length; i++)
        {
            V_Unit unit = _hits[i].transform.GetComponent<V_Unit>();
            // Skips hits that have no unit, units that are disposed or cannot be attacked, units
            // on the source's team and units already damaged.
            if (unit == null || unit.model.disposed || !unit.model.canBeAttacked ||
                unit.model.teamIdentity == _model.Source.teamIdentity ||
                State.damagedTargets.Contains(unit.model))
            {
                continue;
            }

            State.newTargets.Add(unit.model);
        }
    }

    protected override void Finish()
    {
        base.Finish();

        // Clears the pass flags and both target sets so this state object starts clean if it is
        // used again.
        State.firstTargetPassed = false;
        State.usingMaxRange = false;
        State.newTargets.Clear();
        State.damagedTargets.Clear();
    }
}
