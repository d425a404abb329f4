/*
 * Gives group units a chance to raise their critical multiplier. Each unit's crit event is hooked
 * to ModifyCrit, which uses the chance and multiplier that Activate copies from the active level.
 */
using UnityEngine;

public class C_CriticalStrikeCSGroup : C_CSGroup<M_CriticalStrikeCSGroup>
{
    private CList<float> mults;
    private CList<float> chances;

    public C_CriticalStrikeCSGroup(M_CriticalStrikeCSGroup _model) : base(_model)
    {
        // Chance 0 and multiplier 1 mean no effect until a level activates; Deactivate restores
        // the same values.
        model.chance = 0;
        model.mult = 1;
    }

    public C_CriticalStrikeCSGroup(M_CriticalStrikeCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init()
    {
        base.Init();

        chances = model.param1;
        mults = model.param2;
    }

    /// <summary>
    /// Re-hooks every current unit after loading from a save.
    /// </summary>
    public override void Restore()
    {
        for (int i = 0; i < model.units.Count; i++)
        {
            OnInserted(model.units[i]);
        }
    }

    protected override void Deactivate()
    {
        model.chance = 0;
        model.mult = 1;
    }

    protected override void Activate()
    {
        // Param1 is a percentage: 25 becomes 0.25.
        model.chance = chances[model.level] / 100;
        model.mult = mults[model.level];
    }

    protected override void OnInserted(M_Unit unit)
    {
        unit.fightController.OnModifyCrit += ModifyCrit;
    }

    protected override void OnRemoved(M_Unit unit)
    {
        unit.fightController.OnModifyCrit -= ModifyCrit;
    }

    private void ModifyCrit(ref float mult)
    {
        // The roll must fall below chance. Max means the multiplier can only be raised here, never
        // lowered.
        if (model.level == -1 || Global.rnd.Value() >= model.chance) return;

        mult = Mathf.Max(mult, model.mult);
    }
}
