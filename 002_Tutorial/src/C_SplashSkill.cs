/*
 * A passive skill that splashes around the struck target. Before modification, each physical
 * damage this unit creates also deals a percent of its amount to other attackable units on the
 * target's team within the skill radius of the target. It then plays a splash effect at the
 * target.
 */
using Newtonsoft.Json.Linq;

public class C_SplashSkill : C_PassiveSkill<M_SplashSkill>
{
    public C_SplashSkill(M_SplashSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    {}

    public C_SplashSkill(M_SplashSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    {}

    protected override void Init()
    {
        base.Init();

        unit.fightController.OnDamageCreated += OnDamageCreated;

    }

    protected override void OnDispose()
    {
        base.OnDispose();

        unit.fightController.OnDamageCreated -= OnDamageCreated;

    }


    private void OnDamageCreated(M_Damage damage)
    {
        if (!damage.type.Has(DamageType.Physical))
            return;
        damage.AddAddon(PassiveSkillDamageAddon<M_SplashSkill>.Get<Addon>(model, unit, damage));
    }

    public class Addon : PassiveSkillDamageAddon<M_SplashSkill>
    {
        public override DamageApplicationStage stage => DamageApplicationStage.BeforeModification;


        protected override void OnApply()
        {
            if (damage.amount == 0)
                return;
            // Example: 60 damage with percent 25 deals 15 to each nearby unit as Secondary
            // physical damage from this unit.
            var dmgAmount = damage.amount * model.percent / 100;
            var units     = damage.target.team.units;
            for (var i = 0; i < units.Count; i++)
            {
                var u = units[i];
                // The radius is measured from the struck target, which is itself excluded.
                if (u == damage.target || !u.canBeAttacked || !DistanceUtils.InRadius(damage.target, u, model.radius))
                    continue;
                CS_Damage.Apply(M_Damage.Get(DamageType.Physical | DamageType.Secondary, dmgAmount, unit, u))
                         .Dispose();
            }
            // The effect plays whenever the damage is non-zero, even if no other unit was in
            // range.
            Services.PrefabEffectPool.Create(M_Effect.Get(), "Effects/Prefabs/splash", damage.target.view.tr.position);
        }
    }
}
