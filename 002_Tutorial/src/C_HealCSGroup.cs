/*
 * Copies the heal amount, mana cost and cooldown for the active level from Param1 to Param3 into
 * the model.
 */
using UnityEngine;

public class C_HealCSGroup : C_CSGroup<M_HealCSGroup>
{
    private CList<float> amounts;
    private CList<float> manaCosts;
    private CList<float> cooldowns;

    public C_HealCSGroup(M_HealCSGroup _model) : base(_model)
    {
        // cooldowns is already filled here because Init runs inside the base constructor, so the
        // first level's cooldown becomes the default.
        model.cooldown = cooldowns[0];
    }

    public C_HealCSGroup(M_HealCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init()
    {
        base.Init();

        amounts = model.param1;
        manaCosts = model.param2;
        cooldowns = model.param3;
    }

    protected override void Deactivate()
    {

    }

    protected override void Activate()
    {
        model.amount = amounts[model.level];
        model.cooldown = cooldowns[model.level];
        model.manaCost = manaCosts[model.level];
    }
}
