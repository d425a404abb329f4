/*
 * Makes a projectile rebound after it hits. Each Apply weakens any damage the projectile carries
 * and resolves its strategy controller from the type name stored on the effect. It then either
 * splits a rail projectile into two angled copies or sends an ordinary projectile to the nearest
 * attackable unit on the hit target's team. A missing controller, too little damage, an unknown
 * strategy or no next target sets the remaining count to zero. The IsFinished override keeps the
 * addon out of the pool while rebounds remain and the model exists and is not disposed.
 */
using System;
using UnityEngine;
using static Services;

public class RubberBulletAddon : PassiveSkillEffectAddon<M_RubberProjectileSkill, M_ProjectileEffect>
{
    private int _reboundCount;
    /// <summary>
    /// Rotation of 30 degrees about the z axis, used to fan the two split projectiles out to either
    /// side.
    /// </summary>
    private static readonly Quaternion _splitRotation = Quaternion.AngleAxis(30f, Vector3.forward);
    private const float _effectTimeReduction = .75f;

    public override bool IsFinished => base.IsFinished && (_reboundCount <= 0 || model == null || model.disposed);

    public override IAddon Clone()
    {
        var result = (RubberBulletAddon)base.Clone();
        result._reboundCount = _reboundCount;

        return result;
    }

    protected override void OnInit()
    {
        base.OnInit();
        _reboundCount = model.reboundCount;
    }

    protected override void OnApply()
    {
        if (_reboundCount <= 0 || effect.Target == null)
            return;

        var controllerType = Type.GetType(effect.strategyName);
        var controller = Services.ControllerPool.Get(controllerType);

        if (controller == null)
        {
            _reboundCount = 0;
            return;
        }

        if (effect.damage != null)
        {
            // Reductions compound because the reduced value also becomes the new original. Damage
            // 10 with a factor of 0.5 gives 5, 2.5, 1.25, then 0.625, which is below 1 and ends
            // the rebounds.
            effect.damage.amount = effect.damage.amountOriginal = effect.damage.amountOriginal * model.damageReduction;

            if (effect.damage.amount < 1f)
            {
                _reboundCount = 0;
                return;
            }
        }

        switch (controller)
        {
            case ProjectileRailStrategy railController:
                Split(railController);
                break;
            case IProjectileStrategy<M_ProjectileEffect> regularController:
                Reflect(regularController);
                break;
            default:
                _reboundCount = 0;
                break;
        }
    }

    protected void Reflect(IProjectileStrategy<M_ProjectileEffect> controller)
    {
        var target = effect.Target;
        if (target == null)
        {
            _reboundCount = 0;
            return;
        }

        M_Unit nextTarget = null;
        float minSqrDistance = float.PositiveInfinity;

        var units = target.team.units;

        // Only the first unitCount entries are scanned. The nearest unit by squared distance wins,
        // and an earlier unit keeps a tie.
        for (int i = 0, length = target.team.unitCount; i < length; i++)
        {
            var other = units[i];
            if (other == target || other.disposed || !other.canBeAttacked)
                continue;

            var sqrDistance = DistanceUtils.SqrDistance(target, other);
            if (sqrDistance < minSqrDistance)
            {
                minSqrDistance = sqrDistance;
                nextTarget = other;
            }
        }

        if (nextTarget == null)
        {
            _reboundCount = 0;
            return;
        }

        _reboundCount--;

        var previousTargetPosition = effect.Target.view.tr.position + effect.offset;
        // The old projectile is marked ended, and a clone continues from the hit point with 75% of
        // its time, so 1 second becomes 0.75 and then 0.5625.
        effect.end = effect.finished = true;

        effect = (M_ProjectileEffect)effect.Clone();
        effect.time *= _effectTimeReduction;
        effect.end = effect.finished = false;
        effect.startPosition = effect.pos = previousTargetPosition;

        controller.Retarget(effect, nextTarget, effect.offset != Vector3.zero);
        Services.PrefabEffectPool.Create(effect, effect.address, previousTargetPosition);
    }

    protected void Split(ProjectileRailStrategy controller)
    {
        _reboundCount--;

        // If the projectile still sits at its start position, the split starts from the target
        // plus offset; otherwise it starts from where the projectile view is now.
        var position = effect.startPosition == effect.view.transform.position
            ? effect.Target.view.tr.position + effect.offset
            : effect.view.transform.position;

        effect.end = effect.finished = true;

        effect = (M_ProjectileEffect)effect.Clone();
        effect.time *= _effectTimeReduction;
        effect.end = effect.finished = false;
        effect.startPosition = effect.pos = position;

        var clone = (M_ProjectileEffect)effect.Clone();

        var baseDirection = Vector3.right;

        // Inside each UseWith scope the controller works on that effect. The first copy turns 30
        // degrees one way and the clone 30 degrees the other, each aiming one direction vector
        // past the start.
        using (controller.UseWith(effect))
        {
            baseDirection = controller.Direction;

            controller.Direction = Quaternion.Inverse(_splitRotation) * baseDirection;
            effect.groundTarget = effect.startPosition + controller.Direction;
            controller.Retarget(null, effect.offset != Vector3.zero);
        }

        using (controller.UseWith(clone))
        {
            controller.Direction = _splitRotation * baseDirection;
            clone.groundTarget = clone.startPosition + controller.Direction;
            controller.Retarget(null, clone.offset != Vector3.zero);
        }

        Services.PrefabEffectPool.Create(effect, effect.address, position);
        Services.PrefabEffectPool.Create(clone, effect.address, position);
    }
}
