/*
 * Devours a target that is not Big, calling Interact on every channeling tick until the target's
 * health reaches zero. CreateDamage supplies the magical damage: the model's fixed damage scaled
 * by the unit's damage multiplier, plus a percentage of the target's maximum health. If the skill
 * is aborted while the target is alive, not disposed and still hidden, OnAbort places the target
 * at or near the devourer and removes the traits it held.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_DevourSkill : C_ActiveSkill<M_DevourSkill>
{
    private static readonly string[] _animationNames = { "grab-start", "grab-end", "cast-channel", "cast-recovery" };
    public override string BTName => "NC-DevourSkill";
    public override string[] animationNames => _animationNames;
    public override float SkillRange => _model.range;

    public C_DevourSkill(M_DevourSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {
        // Only this constructor sets the range to 12; the save constructor keeps whatever the
        // model already holds.
        _model.range = 12f;
    }

    public C_DevourSkill(M_DevourSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }

    protected override bool IsInvalidTarget(M_Unit target)
    {
        return base.IsInvalidTarget(target) || target.attributes.Has(Attributes.Big);
    }

    protected override M_Damage CreateDamage()
    {
        // Example: fixedDamage 20, damageMult 1.5, totalMaxHealth 400 and percentDamage 5 give 30
        // + 20 = 50 damage.
        var damage = _model.fixedDamage * unit.damageMult + _model.target.totalMaxHealth * (_model.percentDamage / 100f);
        return M_Damage.Get(DamageType.Magical, damage, unit, _model.target);
    }

    public override void OnAbort()
    {
        base.OnAbort();
        // Each guard returns early: a disposed skill model, no target, a dead or disposed target,
        // or a target that is not hidden.
        if (_model.disposed)
        {
            return;
        }
        if (_model.target == null)
        {
            return;
        }
        if (_model.target.disposed || _model.target.dead)
        {
            return;
        }
        if (!_model.target.hidden)
        {
            return;
        }
        // A dead devourer drops the target exactly at its own position; a living one places it at
        // a free grid cell near itself.
        if (unit.dead)
        {
            _model.target.view.tr.position = view.tr.position;
        }
        else
        {
            _model.target.view.tr.position = C_Grid.Get("units", 6).GetFreePosition(_model.target, view.tr.position, unit.team.units, unit.team.enemy.units);
        }
        // Releasing the target also drops the traits it held while inside (DevourSkillExtensions.AfterGrabStart).
        _model.target.traits &= ~(Traits.Invulnerable | Traits.Hidden | Traits.Disabled);
        _model.target.Commit(M_Unit._traits);
        _model.target = null;
    }

    public override bool IsStillApplicable()
    {
        // A missing or dead target ends the channel and clears the reference.
        if (_model.target == null || _model.target.traits.Has(Traits.Dead))
        {
            _model.target = null;
            return false;
        }
        return true;
    }

    public override bool OnChanneling()
    {
        Interact();
        // At zero or below, the target is cleared before the base handler runs, so a later OnAbort
        // finds no target to release.
        if (_model.target.health <= 0)
        {
            _model.target = null;
            return base.OnChanneling();
        }
        return false;
    }
}
