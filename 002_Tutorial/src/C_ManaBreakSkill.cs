/*
 * A passive skill that burns mana on hit. Each physical damage this unit creates gets an addon
 * that, before application, deals a separate Mana-type damage of the skill amount to the target
 * and shows a mana-break effect there.
 */
using Newtonsoft.Json.Linq;

public class C_ManaBreakSkill : C_PassiveSkill<M_ManaBreakSkill>
{
    public C_ManaBreakSkill(M_ManaBreakSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    { }

    public C_ManaBreakSkill(M_ManaBreakSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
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

        damage.AddAddon(PassiveSkillDamageAddon<M_ManaBreakSkill>.Get<Addon>(model, unit, damage));
    }

    public class Addon : PassiveSkillDamageAddon<M_ManaBreakSkill>
    {
        public override DamageApplicationStage stage => DamageApplicationStage.BeforeApplication;


        protected override void OnApply()
        {
            // Only burns mana when the target can be attacked and still has mana above zero.
            if (damage.target.canBeAttacked && damage.target.mana > 0)
            {
                // The mana damage is applied at once and its damage object disposed right away,
                // separately from the physical hit that carries this addon.
                CS_Damage.Apply(M_Damage.Get(DamageType.Mana, model.amount, damage.source, damage.target)).Dispose();
                var effect = M_Effect.Get();
                // For projectile hits the effect is placed at the projectile's offset from the
                // target, otherwise at the target view's contact point; its unit is assigned after
                // Create.
                if (damage.projectile != null)
                    Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/mana-break", damage.target.view.tr.position + damage.projectile.offset); 
                else 
                    Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/mana-break", damage.target.view.tr.position + damage.target.view.GetContactPoint()); 
                effect.unit = damage.target;
            }
        }
    }
}
