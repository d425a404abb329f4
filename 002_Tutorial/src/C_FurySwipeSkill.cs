/*
 * A passive skill that stacks bonus damage during a fight. Each physical damage this unit creates
 * gets an addon that, before the damage is applied, raises the unit's bonusDamage by the skill
 * amount and adds it to a running total. AfterFight takes that whole total back off.
 */
using Newtonsoft.Json.Linq;

public class C_FurySwipeSkill : C_PassiveSkill<M_FurySwipeSkill>
{
    public C_FurySwipeSkill(M_FurySwipeSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    { }

    public C_FurySwipeSkill(M_FurySwipeSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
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
        damage.AddAddon(PassiveSkillDamageAddon<M_FurySwipeSkill>.Get<Addon>(model, unit, damage));
    }

    /// <summary>
    /// Example: amount 2 over three hits adds 6 bonusDamage and leaves accumulated at 6; this
    /// removes the 6 and resets the counter.
    /// </summary>
    public override void AfterFight()
    {
        unit.Set(M_Unit._bonusDamage, unit.bonusDamage - model.accumulated);
        model.accumulated = 0;

    }

    public class Addon : PassiveSkillDamageAddon<M_FurySwipeSkill>
    {
        public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;


        protected override void OnApply()
        {
            // A missing or disposed unit gets no bonus and adds nothing to the total.
            if (unit?.disposed ?? true) return;
            unit.Set(M_Unit._bonusDamage, unit.bonusDamage + model.amount);
            model.accumulated += model.amount;
        }
    }
}
