/// <summary>
/// Runs the three-unit summon with a science tower as the summoned unit. Start summons at once,
/// moving the subgroup straight into Channeling. Channeling lasts while the tower is still being
/// created or still plays its spawn clip, so the end of that clip ends the subgroup.
/// </summary>
public class C_ScientistCSGroup : C_SummonCSGroup<M_ScientistCSGroup> 
{
    protected override Class SummonClass => Class.SciTower;
    protected override string SummonName => "SummonName.SciTower";
    
    public C_ScientistCSGroup(M_ScientistCSGroup _model) : base(_model)
    {
    }

    public C_ScientistCSGroup(M_ScientistCSGroup _model, bool fromSave) : base(_model, fromSave)
    {
    }
    
    public override bool Start(M_Unit unit)
    {
        if (!base.Start(unit))
        {
            return false;
        }

        Summon(unit);

        return true;
    }
    
    public override sealed void Summon(M_Unit unit)
    {
        Summon(unit, M_SummonCSGroup.SubgroupState.Channeling);
    }

    protected override bool IsStillChanneling(M_SummonCSGroup.Subgroup subgroup)
    {
        // A null summon means the async creation has not completed yet.
        return subgroup.summon == null || subgroup.summon.view.animator.currentName == "spawn";
    }

    protected override void HoldSummoning(M_SummonCSGroup.Subgroup subgroup, float time)
    {
        if (subgroup.summon == null)
        {
            return;
        }
        
        // This is called on every check while a member can't act. The clip is played with 0 as its
        // last argument, whereas ResumeSummoning passes model.castSpeed as speed. Both reset
        // animEndTime from C_Fight.time.
        subgroup.summon.animEndTime = C_Fight.time + subgroup.summon.view.animator.Play("spawn", -1, 0, float.PositiveInfinity, 0);
    }

    protected override void ResumeSummoning(M_SummonCSGroup.Subgroup subgroup)
    { 
        if (subgroup.summon == null)
        {
            return;
        }
        
        subgroup.summon.animEndTime = C_Fight.time + subgroup.summon.view.animator.Play("spawn", -1, 0, float.PositiveInfinity, speed: model.castSpeed);
    }

    protected override void DestroySubgroup(M_SummonCSGroup.Subgroup subgroup)
    {
        base.DestroySubgroup(subgroup);
        // The tower is killed only while it is still spawning; once the spawn clip is over it
        // stays.
        if (subgroup.summon != null && subgroup.summon.view.animator.currentName == "spawn")
        {
            subgroup.summon.health = 0;
        }
    }
}
