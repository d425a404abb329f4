/*
 * Class skill that throws a grenade at its target, with the range taken from the class skill
 * group. When the projectile applies, ProjectileAddon spawns a bomb effect at the target's
 * position. That effect's ExplodeAddon deals magical damage, with the group's damage value, to
 * each attackable unit of the addon unit's team within the group's radius of the effect position.
 * No damage is dealt outside the Fight stage.
 */
using Newtonsoft.Json.Linq;

public class C_BombCSkill : C_ClassSkill<M_CSkill, M_BombCSGroup>
{
    static readonly string[] _animationNames = { "attack", "recovery" };
    public override string BTName => "NC-Skill";
    public override string[] animationNames => _animationNames;
    public override float SkillRange => csGroup.range;
    public string ProjectileAddress => "Effects/Prefabs/Projectiles/grenade";

    public C_BombCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {

    }

    public C_BombCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }

    protected override void Interact()
    {
        // Damage is not dealt here but later, when the projectile addon applies. The target is
        // cleared so the next action chooses again.
        var launch = view.LaunchProjectile(_model.target, ProjectileAddress);
        launch.addons.Add(ActiveSkillEffectAddon<M_CSkill, M_ProjectileEffect>.Get<ProjectileAddon>(_model, default, launch));
        _model.target = default;
    }

    class ProjectileAddon : ActiveSkillEffectAddon<M_CSkill, M_ProjectileEffect>
    {
        protected override void OnApply()
        {
            var explode = M_Effect.Get();
            // Passes the projectile's target into the explosion addon, and the bomb prefab is
            // placed at that target's current position.
            explode.addons.Add(ActiveSkillEffectAddon<M_CSkill, M_Effect>.Get<ExplodeAddon>(model, effect.target, explode));
            Services.PrefabEffectPool.Create(explode, "Effects/Prefabs/bomb", effect.target.view.tr.position);
        }
    }

    class ExplodeAddon : ActiveSkillEffectAddon<M_CSkill, M_Effect>
    {
        protected override void OnApply()
        {
            // Walks the team backward from the last unit and skips units that cannot be attacked.
            if (Global.Root.session.stage == SessionStage.Fight)
            {
                var myTeam = unit.team;
                for (int i = myTeam.units.Count - 1; i >= 0; i--)
                {
                    var other = myTeam.units[i];
                    if (!other.canBeAttacked)
                        continue;
                    var castedBy = (M_BombCSGroup)model.csGroup;
                    if (DistanceUtils.InRadius(effect.pos, unit, other, castedBy.radius))
                    {
                        var damage = M_Damage.Get(DamageType.Magical, castedBy.damage, unit, other);
                        CS_Damage.Apply(damage).Dispose();
                    }
                }
            }
        }
    }
}
