/*
 * Copies the dodge cooldown for the active level from Param1 into the model; deactivating keeps
 * the last value.
 */
using UnityEngine;

public class C_DodgeCSGroup : C_CSGroup<M_DodgeCSGroup>
{
    private CList<float> cooldowns;

    public C_DodgeCSGroup(M_DodgeCSGroup _model) : base(_model)
    {

    }

    public C_DodgeCSGroup(M_DodgeCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init()
    {
        base.Init();

        cooldowns = model.param1;
    }

    protected override void Deactivate()
    {

    }

    protected override void Activate()
    {
        model.cooldown = cooldowns[model.level];
    }
}
