/// <summary>
/// Runs the three-unit summon with a tentacle as the summoned unit and a pentagram effect at the
/// shared spot. Start adds the pentagram after the base checks, and Summon moves a started subgroup
/// to Summoning. Channeling lasts while the tentacle is still being created or is still alive.
/// </summary>
public class C_CultistCSGroup : C_SummonCSGroup<M_CultistCSGroup>
{
    protected override Class SummonClass => Class.Tentacle;
    protected override string SummonName => "SummonName.Tentacle";

    public C_CultistCSGroup(M_CultistCSGroup _model) : base(_model)
    {
    }

    public C_CultistCSGroup(M_CultistCSGroup _model, bool fromSave) : base(_model, fromSave)
    {
    }

    public override bool Start(M_Unit unit)
    {
        if (!base.Start(unit))
        {
            return false;
        }

        M_SummonCSGroup.Subgroup subgroup = FindSubgroup(unit).Item1;
        // Reached only when base.Start succeeded, so the unit's subgroup was Idle and is now
        // Started.
        subgroup.pentagram = Services.PrefabEffectPool.Create(M_Effect.Get(), "Effects/Prefabs/Pentagram", subgroup.targetPos);

        return true;
    }
    
    public override sealed void Summon(M_Unit unit)
    {
        Summon(unit, M_SummonCSGroup.SubgroupState.Summoning);
    }

    protected override bool IsStillChanneling(M_SummonCSGroup.Subgroup subgroup)
    {
        return subgroup.summon == null || !subgroup.summon.dead;
    }

    protected override void HoldSummoning(M_SummonCSGroup.Subgroup subgroup, float time)
    {
    }

    protected override void ResumeSummoning(M_SummonCSGroup.Subgroup subgroup)
    {
    }

    protected override void DestroySubgroup(M_SummonCSGroup.Subgroup subgroup)
    {
        base.DestroySubgroup(subgroup);
        
        if (subgroup.pentagram != null)
        {
            subgroup.pentagram.view.SetTrigger("end");
        }
        if (subgroup.summon != null)
        {
            subgroup.summon.health = 0;
        }

        // Releases the 48 radius that Update occupied around the pentagram spot, so a later
        // subgroup can use it.
        C_Grid.Get("pentagrams", 12).Free(subgroup.targetPos, 48);
    }
}
