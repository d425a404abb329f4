/*
 * Charges the unit at an enemy that is at least triggerDistance away. StartExecution resets the
 * speed and the knocked list. OnChanneling runs each tick and moves the unit toward the target at
 * a speed that ramps up. Along the way, each live, visible enemy in range and within maxAngle of
 * the charge direction is knocked back once per charge, with magical damage attached. Reaching the
 * target snaps the unit to a free grid position and hands control back to the base channel
 * handling. Losing the target, through IsStillApplicable or a null check, stops the view.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_ChargeSkill : C_ActiveSkill<M_ChargeSkill>
{
    private static readonly string[] _animationNames = { "charge-in", "charge", "charge-out" };
    /// <summary>
    /// The speed ramps from 50 to 200 at 350 per second, so the cap is reached after about 0.43 s
    /// (150 / 350).
    /// </summary>
    private static readonly float startSpeed = 50f;
    private static readonly float endSpeed = 200f;
    private static readonly float acceleration = 350f;
    private static readonly float knockbackSpeed = 180f;
    private static readonly float knockbackAcceleration = -150f;
    private static readonly float maxAngle = 90f;
    private static readonly KnockbackType knockbackType = KnockbackType.Fly;
    /// <summary>
    /// A target closer than 100 does not start a charge; ReadyToAct returns false for it.
    /// </summary>
    private static readonly float triggerDistance = 100f;
    public override string BTName => "NC-ChargeSkill";
    public override float SkillRange => 16f;
    public override string[] animationNames => _animationNames;
    protected override C_Action<M_ChargeSkill>.CommitPoint CastCommitPoint
    {
        get
        {
            return C_Action<M_ChargeSkill>.CommitPoint.StartFirstAnimation;
        }
    }

    public C_ChargeSkill(M_ChargeSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {

    }

    public C_ChargeSkill(M_ChargeSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }

    public override bool ReadyToAct()
    {
        var target = FindValidTarget();
        if (target == null || DistanceUtils.Distance(view, target) < triggerDistance)
        {
            return false;
        }
        _model.target = target;
        return true;
    }

    protected override M_Damage CreateDamage()
    {
        return M_Damage.Get(DamageType.Magical, _model.damage, unit, _model.target);
    }

    /// <summary>
    /// The knockback uses the given direction rather than positions; OnChanneling passes the vector
    /// from the charger to the victim.
    /// </summary>
    protected M_Knockback CreateKnockback(M_Unit target, Vector2 dir)
    {
        return M_Knockback.Get(knockbackType, knockbackSpeed, knockbackAcceleration, dir);
    }

    protected override M_Unit FindValidTarget()
    {
        // jc is replaced by SortByDistance's result and scanned from its last element, returning
        // the last attackable entry. OnChanneling later reuses this same jc list as its
        // candidates.
        jc = SortByDistance();
        for (int i = jc.Count - 1; i >= 0; --i)
        {
            if (jc[i].canBeAttacked)
            {
                return jc[i];
            }
        }

        return null;
    }

    public override void StartExecution()
    {
        base.StartExecution();
        view.OccupyCurrentPosition(false);
        _model.currentSpeed = startSpeed;
        // Each charge starts with an empty knocked set, so a unit can be knocked back at most once
        // per charge.
        _model.knockedUnits.Clear();
    }

    public override bool IsStillApplicable()
    {
        // A dead or hidden target ends the charge: the view stops and the stored target is
        // dropped.
        if (_model.target == null || _model.target.traits.HasAny(Traits.Dead | Traits.Hidden))
        {
            view.Stop();
            _model.target = null;
            return false;
        }
        return true;
    }

    public override bool OnChanneling()
    {
        // With no target, the view stops and the base channel handler decides the result.
        if (_model.target == null)
        {
            view.Stop();
            return base.OnChanneling();
        }
        bool targetHit = false;
        Vector2 direction = _model.target.view.tr.position - unit.view.tr.position;
        // Reverse iteration keeps the indices valid when RemoveAt prunes dead or disposed units.
        for (int i = jc.Count - 1; i >= 0; --i)
        {
            var u = jc[i];
            if (u.dead || u.disposed)
            {
                jc.RemoveAt(i);
                continue;
            }
            if (!u.hidden && !_model.knockedUnits.Contains(u) && InRange(u))
            {
                var d = CreateDamage();
                d.target = u;
                var enemyDir = (Vector2)u.view.tr.position - (Vector2)unit.view.tr.position;
                // Only units within 90 degrees of the line to the target are knocked back and
                // recorded. A unit outside that cone is neither knocked nor recorded, so it is
                // checked again on the next tick.
                if (Vector2.Angle(direction, enemyDir) <= maxAngle)
                {
                    var k = CreateKnockback(u, enemyDir);
                    k.damage = d;
                    u.fightController.ApplyKnockBack(k);
                    _model.knockedUnits.Add(u);
                }
                // The target counts as hit whenever it is in range, even if it lay outside the
                // knockback cone.
                if (u == _model.target)
                {
                    targetHit = true;
                }
            }
        }
        if (targetHit)
        {
            // The unit is snapped to a free cell near where it stopped before the channel is
            // handed back.
            view.tr.position = C_Grid.Get("units", 6).GetFreePosition(unit, view.tr.position, unit.team.units, unit.team.enemy.units);
            view.Stop();
            return base.OnChanneling();
        }
        float currentSpeed = _model.currentSpeed;
        // With these constants only the first branch applies. At 60 fps, one tick takes the speed
        // from 50 to about 55.8 (50 + 350 / 60), clamped at 200. The second branch covers an end
        // speed below the start speed and clamps from below.
        if (endSpeed > startSpeed && currentSpeed < endSpeed)
        {
            currentSpeed = Mathf.Min(endSpeed, currentSpeed + acceleration * Time.deltaTime);
        }
        else if (endSpeed < startSpeed && currentSpeed > endSpeed)
        {
            currentSpeed = Mathf.Max(endSpeed, currentSpeed + acceleration * Time.deltaTime);
        }
        _model.currentSpeed = currentSpeed;
        // The direction is recomputed every tick so the charge follows a moving target; returning
        // false keeps the channel going.
        Vector3 dir = (_model.target.view.tr.position - view.tr.position).normalized;
        view.tr.position += dir * Time.deltaTime * currentSpeed;
        return false;
    }
}
