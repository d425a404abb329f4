/*
 * A passive skill that splashes physical hits. Before modification, each physical damage this unit
 * creates also deals a percent of its amount to every other attackable unit on the target's team
 * within the skill radius of the attacking unit itself.
 */
using Newtonsoft.Json.Linq;

public class C_SplashAroundSkill : C_PassiveSkill<M_SplashAroundSkill>
{
    public C_SplashAroundSkill(M_SplashAroundSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    { }

    public C_SplashAroundSkill(M_SplashAroundSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    { }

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

        damage.AddAddon(PassiveSkillDamageAddon<M_SplashAroundSkill>.Get<Addon>(model, unit, damage));
    }

    public class Addon : PassiveSkillDamageAddon<M_SplashAroundSkill>
    {
        public override DamageApplicationStage stage => DamageApplicationStage.BeforeModification;


        protected override void OnApply()
        {
            if (damage.amount == 0)
                return;

            // Example: 50 damage with percent 30 deals 15 to each unit in range; zero damage
            // splashes nothing.
            var dmgAmount = damage.amount * model.percent / 100;
            var units     = damage.target.team.units;
            for (var i = 0; i < units.Count; i++)
            {
                var u = units[i];
                // The radius is measured from this unit, not from the struck target, and the
                // target itself is excluded.
                if (u == damage.target || !u.canBeAttacked || !DistanceUtils.InRadius(unit, u, model.radius))
                    continue;
                // Splash hits are marked Secondary and come from this unit.
                CS_Damage.Apply(M_Damage.Get(DamageType.Physical | DamageType.Secondary, dmgAmount, unit, u))
                         .Dispose();
            }
        }
    }
}
