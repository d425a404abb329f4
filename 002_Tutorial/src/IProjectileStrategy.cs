/*
 * Strategy that moves a projectile effect. Every method receives the projectile model, so
 * per-projectile state lives there rather than in the strategy. FindTargets fills the list it is
 * given, and GetNextPosition advances by deltaTime. The model type parameter is contravariant.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IProjectileStrategy<in TProjectileModel> where TProjectileModel : M_ProjectileEffect {
    void Init(TProjectileModel model);

    bool FindTargets(TProjectileModel model, IList<M_Unit> targets);

    Vector3 GetNextPosition(TProjectileModel model, float deltaTime);

    void Rotate(TProjectileModel model, Vector3 direction);

    void Retarget(TProjectileModel model, M_Unit newTarget, bool useOffset);

    bool IsFinished(TProjectileModel model);

    void Finish(TProjectileModel model);
}
