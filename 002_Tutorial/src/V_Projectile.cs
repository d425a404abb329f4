/*
 * Moves a projectile effect each frame under a strategy chosen by name and damages the units it
 * reaches. OnInit fills the model with its start position, speed, rotation flag and contact-point
 * offset, then initialises the strategy. Update first asks the strategy for targets hit, then
 * either finishes or moves. The strategy comes from the controller pool and, like the pooled
 * target list, is dropped in OnRelease, so a reused view resolves them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class V_Projectile : PrefabEffect<M_ProjectileEffect>
{
    public float speed = 100f;
    public bool useOffset = true;
    public bool rotate;
    public AnimationClip shell;

    List<M_Unit> _currentTargets;
    IProjectileStrategy<M_ProjectileEffect> _strategy;
    public IProjectileStrategy<M_ProjectileEffect> Strategy {
        get {
            if (_strategy == null) {
                // A non-null strategyName goes through Type.GetType, so it must resolve from that
                // bare string; OnInit fills it with the default strategy's short Name.
                Type type = model?.strategyName == null ? DefaultStrategyType : Type.GetType(model.strategyName);
                _strategy = (IProjectileStrategy<M_ProjectileEffect>) Services.ControllerPool.Get(type);
            }
            return _strategy;
        }
    }
    protected virtual Type DefaultStrategyType => typeof(ProjectileDefaultStrategy);
    protected virtual bool IsFinished => Strategy.IsFinished(model);

    protected override void OnInit()
    {
        base.OnInit();

        // Kept for the instance's life; claimed from ListPool with capacity 8.
        _currentTargets = _currentTargets ?? ListPool<M_Unit>.Claim(8);
        model.strategyName = model.strategyName ?? DefaultStrategyType.Name;
        if (model.damage != null) {
            model.damage.projectile = model;
        }
        model.startPosition = transform.position;
        model.currentSpeed = speed;
        model.rotate = rotate;
        // With useOffset set, offset becomes the target's contact point, or keeps its old value
        // when there is no target; otherwise it is zero.
        model.offset = useOffset ? model.Target?.view.GetContactPoint() ?? model.offset : Vector3.zero;

        Strategy.Init(model);

        if (shell != null) {
            M_Unit source = model.Source;
            // Spawns the shell clip at the source unit's view.
            Services.SimpleEffectPool.Create(shell, source.view.transform, false);
        }
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        ListPool<M_Unit>.Release(_currentTargets);
        _currentTargets = null;
        _strategy = null;
    }

    protected virtual void Update()
    {
        // Skips finished projectiles and frames with zero deltaTime.
        if (model.finished || Time.deltaTime == 0f)
            return;
        // Damage is checked before IsFinished, so a hit on the final frame still counts.
        bool didHit = TryInflictDamage();
        
        if (IsFinished) {
            // Addons fire here only on a miss; on a hit, TryInflictDamage has already applied
            // them.
            Finish(!didHit);
            return;
        }

        Move(Time.deltaTime);
        // model.time advances after moving, and V_ProjectileEased reads it after base.Update.
        model.time += Time.deltaTime;
    }

    protected virtual bool TryInflictDamage()
    {
        bool hitTarget = Strategy.FindTargets(model, _currentTargets);
        if (hitTarget) {
            // Iterates backwards so each target can be removed once damaged, leaving the list
            // empty for the next frame.
            for (int i = _currentTargets.Count - 1; i >= 0; i--) {
                DamageTarget(_currentTargets[i]);
                _currentTargets.RemoveAt(i);
            }
            ApplyAddons();
        }
        return hitTarget;
    }

    protected virtual void DamageTarget(M_Unit target)
    {
        // Target is overwritten on each hit, so after several hits it holds the one at index 0.
        model.Target = target;
        if (model.damage != null && model.Target.canBeAttacked) {
            // Each hit starts again from amountOriginal.
            model.damage.amount = model.damage.amountOriginal;
            CS_Damage.Apply(model.damage);
        }
    }

    protected virtual void Move(float deltaTime)
    {
        Vector3 change = Strategy.GetNextPosition(model, deltaTime);
        if (rotate) {
            Strategy.Rotate(model, change);
        }
        // The strategy returns a displacement, which is added to the current position.
        transform.position += change;
    }

    protected virtual void Finish(bool triggerAddons)
    {
        model.finished = true;
        if (triggerAddons) {
            model.view.ApplyAddons();
        }
        Strategy.Finish(model);
    }
}
