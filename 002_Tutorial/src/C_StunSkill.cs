/*
 * Throws a stun hammer. Interact launches a projectile at the stored target with a ProjectileAddon
 * attached, then clears the target. When the projectile applies and its target is dead, only a
 * blast effect is played at the target's position. Otherwise a blast effect bound to the target
 * carries a StunEffectAddon. If the unit can still be attacked, that addon reuses or creates a
 * permanent stun status and activates it for the model's duration.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_StunSkill : C_ActiveSkill<M_StunSkill>
{
    public override string BTName => "NC-Skill";
    public override float SkillRange => _model.range;

    public string ProjectileAddress => "Effects/Prefabs/Projectiles/stun-hammer";

    public C_StunSkill(M_StunSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {

    }

    public C_StunSkill(M_StunSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }

    protected override void Interact()
    {
        var projectileEffect = view.LaunchProjectile(_model.target, ProjectileAddress);
        projectileEffect.addons.Add(ActiveSkillEffectAddon<M_StunSkill, M_ProjectileEffect>.Get<ProjectileAddon>(_model, null, projectileEffect));
        // The projectile keeps its own target, so the skill's target can be cleared right after
        // launch.
        _model.target = null;
    }

    class ProjectileAddon : ActiveSkillEffectAddon<M_StunSkill, M_ProjectileEffect>
    {
        protected override void OnApply()
        {
            var target = effect.target;
            var eff = M_Effect.Get();
            // A dead target gets only the blast visual at its position, with no addon and so no
            // stun.
            if (target.dead)
            {
                Services.PrefabEffectPool.Create(eff, "Effects/Prefabs/stun-hammer-blast", target.view.tr.position);
                return;
            }
            eff.unit = target;
            eff.addons.Add(ActiveSkillEffectAddon<M_StunSkill, M_Effect>.Get<StunEffectAddon>(model, null, eff));
            Services.PrefabEffectPool.Create(eff, "Effects/Prefabs/stun-hammer-blast", 0.4f);
        }
    }

    class StunEffectAddon : ActiveSkillEffectAddon<M_StunSkill, M_Effect>
    {
        private static readonly IC_Status<M_StunStatus> _statusController = M_Status.LookForController<M_StunStatus>();

        protected override void OnApply()
        {
            // Units that can no longer be attacked when the blast applies are not stunned.
            if (!effect.unit.canBeAttacked)
            {
                return;
            }
            var status = _statusController.GetStatus(effect.unit) ?? _statusController.CreateStatus(effect.unit, StatusScope.Permanent, StatusPriority.Temporary);
            _statusController.Activate(status, model.duration);
        }
    }
}
