/*
 * A passive skill that heals this unit by a percent of the physical damage it deals, after that
 * damage has been applied.
 */
using Newtonsoft.Json.Linq;

public class C_VampirismSkill : C_PassiveSkill<M_VampirismSkill>
{
    public C_VampirismSkill(M_VampirismSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    {}

    public C_VampirismSkill(M_VampirismSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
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

        damage.AddAddon(PassiveSkillDamageAddon<M_VampirismSkill>.Get<Addon>(model, unit, damage));
    }

    public class Addon : PassiveSkillDamageAddon<M_VampirismSkill>
    {
        public override DamageApplicationStage stage => DamageApplicationStage.After;


        protected override void OnApply()
        {
            // Nothing is healed for zero damage or when the attacker is dead.
            if (damage.amount == 0 || unit.dead)
                return;

            // Example: 80 damage with percent 25 heals 20, applied as Heal damage from the unit to
            // itself.
            var dmgAmount = damage.amount * model.percent / 100;

            var healDamage = CS_Damage.Apply(M_Damage.Get(DamageType.Heal, dmgAmount, unit, unit));
            // The effect is shown only when the applied heal amount is positive, and the heal
            // object is disposed after that amount is read.
            if (healDamage.amount > 0)
            {
                var effect = M_Effect.Get();
                effect.unit = unit;
                Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/vampirism", 0);
            }
            healDamage.Dispose();
        }
    }
}
