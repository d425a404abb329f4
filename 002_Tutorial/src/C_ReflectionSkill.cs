/*
 * A passive skill that reflects a percent of the physical damage this unit takes, measured after
 * armor, back to the attacker.
 */
using Newtonsoft.Json.Linq;

public class C_ReflectionSkill : C_PassiveSkill<M_ReflectionSkill>
{
    public C_ReflectionSkill(M_ReflectionSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    {}

    public C_ReflectionSkill(M_ReflectionSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    {}

    protected override void Init()
    {
        base.Init();

        unit.fightController.OnAfterArmorApplied += OnDamage;
    }


    protected override void OnDispose()
    {
        base.OnDispose();

        unit.fightController.OnAfterArmorApplied -= OnDamage;
    }


    private void OnDamage(M_Damage damage, M_Unit _)
    {
        // Secondary damage is ignored and the reflected hit is itself Secondary, so a reflection
        // cannot bounce back and forth.
        if (!damage.type.Has(DamageType.Physical) || damage.type.Has(DamageType.Secondary))
            return;
        var source = damage.source;
        // There is nothing to reflect to if the attacker is missing, disposed or dead.
        if (source == null || source.disposed || source.dead) 
            return;
        // Example: 40 damage after armor with percent 25 sends 10 back.
        CS_Damage.Apply(M_Damage.Get(DamageType.Physical | DamageType.Secondary, damage.amount * model.percent / 100, unit, source))
                           .Dispose();
    }
}
