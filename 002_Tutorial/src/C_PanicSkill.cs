/*
 * Panic reaction, triggered when an enemy able to attack is within the trigger radius.
 * StartExecution plays a fear-taunt effect on the unit. Interact applies a combined status to the
 * unit, then taunts nearby enemies. The combined status is built once, with a fear child and a
 * speed bonus child, and is found again through GetStatus keyed on the model. Taunt gives each
 * attack-capable enemy within tauntRadius a timed taunted status that points at this unit; both
 * statuses are activated for the model's duration.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_PanicSkill : C_ActiveSkill<M_PanicSkill>
{
    private static readonly IC_Status<M_CombinedStatus> _statusController = M_Status.LookForController<M_CombinedStatus>();
    private static readonly IC_Status<M_TauntedStatus> _tauntedStatusController = M_Status.LookForController<M_TauntedStatus>();
    private static readonly string[] _animationNames = { "fear-taunt", "idle" };
    public override float SkillRange => _model.triggerRadius;
    public override string BTName => "NC-PanicSkill";
    public override string[] animationNames => _animationNames;

    public C_PanicSkill(M_PanicSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {
    }

    public C_PanicSkill(M_PanicSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {
    }

    protected override bool IsInvalidTarget(M_Unit target)
    {
        // Enemies with the CantAttack attribute never trigger a panic, and Taunt skips them as
        // well.
        return base.IsInvalidTarget(target) || target.attributes.Has(Attributes.CantAttack);
    }

    public override bool ReadyToAct()
    {
        var target = FindValidTarget();
        if (target == null || !InRange(target))
        {
            return false;
        }
        // The searching flag is cleared only when a target was found in range.
        _model.searching = false;
        return true;
    }

    public override void StartExecution()
    {
        base.StartExecution();
        var effect = M_Effect.Get();
        effect.unit = unit;
        Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/fear-taunt", 0f);
    }

    /// <summary>
    /// The empty override means this skill plays no sound through PlaySound.
    /// </summary>
    protected override void PlaySound()
    {

    }

    protected override void Interact()
    {
        // The combined status tied to this model is reused when present, so ConstructStatus runs
        // only on the first cast.
        var status = _statusController.GetStatus(unit, _model) ?? ConstructStatus();
        _statusController.Activate(status, _model.duration);
        Taunt();
    }

    #region core
    private void Taunt()
    {
        var enemies = unit.team.enemy.units;
        for (int i = 0; i < enemies.Count; ++i)
        {
            if (!enemies[i].attributes.Has(Attributes.CantAttack) && DistanceUtils.InRadius(unit, enemies[i], _model.tauntRadius))
            {
                var status = _tauntedStatusController.GetStatus(enemies[i]);
                // The radius is set only when the status is created; an existing taunted status
                // keeps the radius it was given then.
                if (status == null)
                {
                    status = _tauntedStatusController.CreateStatus(enemies[i], StatusScope.Timed, StatusPriority.Temporary);
                    status.radius = _model.tauntRadius;
                }

                // On every cast this unit is added as a taunt target and the status is activated
                // again for the model's duration.
                status.AddTarget(unit);
                _tauntedStatusController.Activate(status, _model.duration);
            }
        }
    }

    M_CombinedStatus ConstructStatus()
    {
        // The parent has Permanent scope, and its children are created with None scope and
        // priority under the same "Panic" label. The unit's statuses are committed once both
        // children are attached.
        var panicStatus = _statusController.CreateStatus(unit, StatusScope.Permanent, StatusPriority.Temporary, _model, "Panic", false);
        var fearStatusController = M_Status.LookForController<M_FearStatus>();
        panicStatus.AddChild(fearStatusController.CreateStatus(unit, StatusScope.None, StatusPriority.None, null, "Panic", false));
        var speedStatusController = M_Status.LookForController<M_SpeedBonusStatus>();
        var speedStatus = speedStatusController.CreateStatus(unit, StatusScope.None, StatusPriority.None, null, "Panic", false);
        speedStatus.Setup(_model.speedBonus, false);
        panicStatus.AddChild(speedStatus);
        unit.Commit(M_Unit._statuses);
        return panicStatus;
    }
    #endregion
}
