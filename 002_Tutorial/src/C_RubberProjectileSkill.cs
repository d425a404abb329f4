/*
 * A passive skill that attaches a RubberBulletAddon to each damage-carrying projectile this unit
 * creates. It is hooked on the after-creation event and unhooked on dispose.
 */
using Newtonsoft.Json.Linq;

public class C_RubberProjectileSkill : C_PassiveSkill<M_RubberProjectileSkill>
{
    public C_RubberProjectileSkill(M_RubberProjectileSkill _model, M_Unit _unit, JObject parameters = null) : base(_model, _unit, parameters)
    { }

    public C_RubberProjectileSkill(M_RubberProjectileSkill _model, M_Unit _unit, bool fromSave) : base(_model, _unit, fromSave)
    { }

    protected override void Init()
    {
        base.Init();

        unit.fightController.OnProjectileCreated += OnProjectileCreated;

    }

    protected override void OnDispose()
    {
        base.OnDispose();

        unit.fightController.OnProjectileCreated -= OnProjectileCreated;

    }


    private void OnProjectileCreated(M_ProjectileEffect projectile)
    {
        // A projectile without damage gets no addon.
        if (projectile.damage == null)
            return;
        projectile.addons.Add(PassiveSkillEffectAddon<M_RubberProjectileSkill, M_ProjectileEffect>.Get<RubberBulletAddon>(model, unit, projectile));
    }
}
