/*
 * Flies a grenade along an arc. State.originalPosition advances along the straight ground path
 * toward the target, and a height that peaks mid-flight is added on top. The returned value is the
 * step from the view's current position to that arced point. Unlike the default strategy, it
 * reacts only to a dead target and not to an invulnerable one.
 */
using System;
using UnityEngine;

public class ProjectileGrenadeStrategy : ProjectileDefaultStrategy<GrenadeProjectileState>
{
    protected override Vector3 GetNextPosition(float deltaTime)
    {
        if (!_model.dead && _model.Target.dead)
        {
            _model.dead = true;
            _model.groundTarget = _model.Target.view.transform.position;
        }

        Vector3 path = _model.TargetPosition - State.originalPosition + _model.offset;
        Vector3 normalizedPath = Vector3.Normalize(path);
        float length = Vector3.Magnitude(path);


        float distance = _model.currentSpeed * deltaTime;
        if (distance >= length)
        {
            distance = length;
            _model.end = true;
        }

        State.originalPosition += normalizedPath * distance;
        float maxPath = Vector3.Magnitude(_model.TargetPosition - _model.startPosition + _model.offset);
        // tween runs from -1 at launch to 1 on arrival, so the height maxPath*(1 -
        // tween²)*maxHeight is zero at both ends; halfway, tween is 0 and the height is
        // maxPath*maxHeight.
        float tween = ((maxPath - length) / maxPath - 0.5f) * 2;
        float tweenHeight = (maxPath - tween * tween * maxPath) * State.maxHeight;
        return new Vector3(State.originalPosition.x, State.originalPosition.y + tweenHeight, 0) - _model.view.transform.position;
    }
}
