/// <summary>
/// Maps each class-skill group's per-level parameter lists onto the named tooltip parameters its
/// localized text expects, with one subclass per group type. The base class calls OnLevelChanged
/// during initialization and again on every level change, then sets "level" and rebuilds, so each
/// override only fills its own keys. Class names follow the "C_" + skill + "CSGroupTooltip" pattern
/// that C_CSGroupTooltip.Create resolves through Type.GetType, so renaming a class breaks that
/// lookup.
/// </summary>
public class C_MageCSGroupTooltip : C_CSGroupTooltip<M_MageCSGroup>
{
    public C_MageCSGroupTooltip(M_MageCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_MageCSGroup group, int level)
    {
        // Here param1 carries damage, param2 mana cost and param3 cooldown. Other groups order
        // their lists differently, so the mapping has to be checked per group type.
        model.parameters["damages"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param3, level);
    }
}

public class C_BombCSGroupTooltip : C_CSGroupTooltip<M_BombCSGroup>
{
    public C_BombCSGroupTooltip(M_BombCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_BombCSGroup group, int level)
    {
        // For this group param1 is mana cost and param2 is cooldown, and damage comes from param4;
        // param3 is not shown.
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["damages"] = Utils.RenderSlashedList(group.param4, level);
    }
}

public class C_CriticalStrikeCSGroupTooltip : C_CSGroupTooltip<M_CriticalStrikeCSGroup>

{
    public C_CriticalStrikeCSGroupTooltip(M_CriticalStrikeCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_CriticalStrikeCSGroup group, int level)
    {
        // Only the chance list gets the extra true argument, and "mult" is a single value from the
        // group rather than a per-level list.
        model.parameters["chances"] = Utils.RenderSlashedList(group.param1, level, true);
        model.parameters["mults"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["mult"] = group.mult;
    }
}

public class C_ASAuraCSGroupTooltip : C_CSGroupTooltip<M_StatBonusCSGroup>
{
    public C_ASAuraCSGroupTooltip(M_StatBonusCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_StatBonusCSGroup group, int level)
    {
        // The one list is rendered with the true flag, the same flag used for the other
        // percent-named keys.
        model.parameters["percents"] = Utils.RenderSlashedList(group.param1, level, true);
    }
}

public class C_SpiritLinkCSGroupTooltip : C_CSGroupTooltip<M_SpiritLinkCSGroup>
{
    public C_SpiritLinkCSGroupTooltip(M_SpiritLinkCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_SpiritLinkCSGroup group, int level)
    {
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["durations"] = Utils.RenderSlashedList(group.param3, level);
        // "percents" is the only list in this group rendered with the true flag.
        model.parameters["percents"] = Utils.RenderSlashedList(group.param4, level, true);
        model.parameters["unitCounts"] = Utils.RenderSlashedList(group.param5, level);
    }
}

public class C_HealCSGroupTooltip : C_CSGroupTooltip<M_HealCSGroup>
{
    public C_HealCSGroupTooltip(M_HealCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_HealCSGroup group, int level)
    {
        model.parameters["amounts"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param3, level);
    }
}

public class C_TankCSGroupTooltip : C_CSGroupTooltip<M_TankCSGroup>
{
    public C_TankCSGroupTooltip(M_TankCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_TankCSGroup group, int level)
    {
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["durations"] = Utils.RenderSlashedList(group.param3, level);
        // armorBonuses gets the true flag while speedBonuses does not.
        model.parameters["armorBonuses"] = Utils.RenderSlashedList(group.param4, level, true);
        model.parameters["speedBonuses"] = Utils.RenderSlashedList(group.param5, level);
    }
}

public class C_DodgeCSGroupTooltip : C_CSGroupTooltip<M_DodgeCSGroup>
{
    public C_DodgeCSGroupTooltip(M_DodgeCSGroup _model) : base(_model) { }

    protected override void OnLevelChanged(M_DodgeCSGroup group, int level)
    {
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param1, level);
        // Both the per-level cooldown list and the group's single cooldown value are exposed.
        model.parameters["cooldown"] = group.cooldown;
    }
}

/// <summary>
/// Generic so that every summon-type group shares this mapping; the Cultist and Scientist
/// subclasses add only a concrete type. A generic type's runtime name carries an arity suffix, so
/// Create's plain-name lookup finds those concrete subclasses rather than this class.
/// </summary>
public class C_SummonCSGroupTooltip<TModel> : C_CSGroupTooltip<TModel> where TModel : M_SummonCSGroup
{
    public C_SummonCSGroupTooltip(TModel _model) : base(_model) { }

    protected override void OnLevelChanged(TModel group, int level)
    {
        model.parameters["manacosts"] = Utils.RenderSlashedList(group.param1, level);
        model.parameters["cooldowns"] = Utils.RenderSlashedList(group.param2, level);
        model.parameters["summonLevels"] = Utils.RenderSlashedList(group.param3, level);
    }
}

public class C_CultistCSGroupTooltip : C_SummonCSGroupTooltip<M_CultistCSGroup>
{
    public C_CultistCSGroupTooltip(M_CultistCSGroup _model) : base(_model) { }
}

public class C_ScientistCSGroupTooltip : C_SummonCSGroupTooltip<M_ScientistCSGroup>
{
    public C_ScientistCSGroupTooltip(M_ScientistCSGroup _model) : base(_model) { }
}
