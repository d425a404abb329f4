/// <summary>
/// Builds, for each unit, a TSkillModel that takes its name and subType from the mutation and
/// points back to it. It copies the current per-level values into the skill, creates its
/// controller, and inserts it into the unit's passive skill list. Committing a unit marks that list
/// dirty and commits it.
/// </summary>
public abstract class C_PassiveSkillMutation<TMutationModel, TSkillModel> : C_SkillMutation<TMutationModel, TSkillModel>
    where TMutationModel : M_PassiveSkillMutation where TSkillModel : M_PassiveSkill, new() {
    
    public C_PassiveSkillMutation(TMutationModel _model, bool fromSave, Newtonsoft.Json.Linq.JObject parameters) : base(_model, fromSave, parameters) {
    }

    protected override void CreateSkill(M_Unit unit) {
        TSkillModel skill = new TSkillModel {
            name = model.name, subType = model.subType, sourceMutation = model
        };

        SetSkillParameters(skill);
        CreateSkillController(unit, skill);
        
        this.AddSkillToUnit<M_PassiveSkill>(skill, unit.passiveSkills);
    }

    protected sealed override void Commit(M_Unit unit) {
        unit.SetDirty(M_Unit._passiveSkills);
        unit.Commit(M_Unit._passiveSkills);
    }
}
