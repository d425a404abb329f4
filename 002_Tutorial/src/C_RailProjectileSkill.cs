/*
 * A passive skill that switches damage-carrying projectiles fired by this unit to the rail
 * strategy. It renames the strategy in the before-creation hook, and projectiles without damage
 * keep their own strategy.
 */
using Newtonsoft.Json.Linq;

public class C_RailProjectileSkill : C_PassiveSkill<M_PassiveSkill>
{
    public C_RailProjectileSkill(M_PassiveSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    { }

    public C_RailProjectileSkill(M_PassiveSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    { }

    protected override void Init()
    {
        base.Init();

        unit.fightController.OnBeforeProjectileCreated += OnBeforeProjectileCreated;

    }

    protected override void OnDispose()
    {
        base.OnDispose();

        unit.fightController.OnBeforeProjectileCreated -= OnBeforeProjectileCreated;
    }


    private void OnBeforeProjectileCreated(M_ProjectileEffect projectile)
    {
        // A projectile with no damage is left unchanged.
        if (projectile.damage == null)
            return;
        projectile.strategyName = nameof(ProjectileRailStrategy);
    }
}
