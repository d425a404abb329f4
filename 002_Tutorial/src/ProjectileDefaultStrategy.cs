/*
 * Moves a projectile straight toward its target each step and sets end once the remaining distance
 * fits into one step. If the target dies or turns invulnerable in flight, the projectile marks
 * itself dead and stores the target's last position as groundTarget. Once ended, FindTargets
 * reports the target, if any, as hit, and Finish fires the view's end trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileDefaultStrategy : ProjectileDefaultStrategy<ProjectileState>
{

}

public abstract class ProjectileDefaultStrategy<TProjectileState> :
    ProjectileStrategyAdapter<M_ProjectileEffect, TProjectileState>
    where TProjectileState : ProjectileState, new()
{
    protected virtual bool HasEndCondition => _model.end;

    protected override bool FindTargets(IList<M_Unit> targets)
    {
        if (HasEndCondition && _model.Target != null)
        {
            targets.Add(_model.Target);
            return true;
        }

        return false;
    }

    protected override Vector3 GetNextPosition(float deltaTime)
    {
        if (!_model.dead && (_model.Target.dead || _model.Target.invulnerable))
        {
            _model.dead = true;
            _model.groundTarget = _model.Target.view.transform.position;
        }

        Vector3 path = _model.TargetPosition - _model.view.transform.position + _model.offset;
        Vector3 normalizedPath = Vector3.Normalize(path);
        float sqrLength = Vector3.SqrMagnitude(path);


        float distance = _model.currentSpeed * deltaTime;
        // Squares are compared to avoid a square root on every step. Example: speed 10 and delta
        // 0.1 give 1, so a path of sqr length 0.64 is reached this step and the move is clamped to
        // 0.8.
        if (distance * distance >= sqrLength)
        {
            distance = Mathf.Sqrt(sqrLength);
            _model.end = true;
        }

        return normalizedPath * distance;
    }

    protected override void Rotate(Vector3 direction)
    {
        // Rotates only around z, so the view's x axis points along direction.
        float rot_z = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        _model.view.transform.rotation = Quaternion.Euler(0f, 0f, rot_z);
    }

    public override void Retarget(M_Unit newTarget, bool useOffset)
    {
        // With useOffset, the offset becomes the new target's contact point, or stays unchanged
        // when newTarget is null; without it, the offset is zero. A null target marks the
        // projectile dead.
        _model.offset = useOffset ? newTarget?.view.GetContactPoint() ?? _model.offset : Vector3.zero;
        _model.Target = newTarget;
        _model.dead = newTarget?.dead ?? true;
    }

    protected sealed override bool IsFinished()
    {
        return _model.finished || HasEndCondition;
    }

    protected override void Finish()
    {
        _model.view.SetTrigger("end");
    }
}
