/*
 * Gives every applicable unit on the team a skill driven by one mutation. For each scalar mutation
 * property, the static constructor finds the same-named public property on TSkillModel. The
 * constructor subscribes to unit insertions and deletions on the team. For a new game above level
 * 0, it also gives skills to the units already present. Each upgrade copies that level's list
 * entries into the scalar properties, then either updates existing skills or creates missing ones.
 * model.skills keeps one skill per unit ID.
 */
using System.Collections.Generic;
using System.Reflection;

public abstract class C_SkillMutation<TMutationModel, TSkillModel> : C_Mutation<TMutationModel> where TMutationModel : M_SkillMutation where TSkillModel : Model, IM_Skill {
    
    private static Dictionary<string, PropertyInfo> skillProperties = new Dictionary<string, PropertyInfo>();
    
    static C_SkillMutation() {
        for (int i = 0; i < properties.Count; i++) {
            // Every copied property name must also exist on TSkillModel, because
            // SetSkillParameters writes through this map.
            skillProperties.Add(properties[i].Key, typeof(TSkillModel).GetProperty(properties[i].Key, BindingFlags.Public | BindingFlags.Instance));
        }
    }

    public C_SkillMutation(TMutationModel _model, bool fromSave, Newtonsoft.Json.Linq.JObject parameters) : base(_model, fromSave, parameters) {
        this.model.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(OnInserted);
        this.model.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToDeleted(OnDeleted);

        if (!fromSave && this.model.level > 0) {
            CList<M_Unit> units = this.model.team.units;
            for (int i = 0; i < units.Count; i++) {
                OnInserted(units[i]);
            }
        }
    }

    protected abstract void CreateSkill(M_Unit unit);

    protected abstract void Commit(M_Unit unit);

    private void OnInserted(M_Unit unit) {
        // A mutation at level 0, or a unit of another class, gets no skill.
        if (this.model.level == 0 || !this.IsApplicable(unit)) return;
        CreateSkill(unit);
        Commit(unit);
    }
    
    protected void SetSkillParameters(TSkillModel skill) {
        for (int i = 0; i < properties.Count; i++) {
            string name = properties[i].Key;
            skillProperties[name].SetValue(skill, properties[i].Value.GetValue(model));
        }
    }
    
    protected void CreateSkillController(M_Unit unit, TSkillModel skill) {
        // The skill is stored under the unit's ID before its controller is built. The controller
        // type "C_<name>Skill" receives (skill, unit, an empty JObject).
        model.skills[unit.ID] = skill;

        System.Activator.CreateInstance(System.Type.GetType("C_" + model.name + "Skill"),
            new object [] {skill, unit, Const.EMPTY_JOBJECT});
    }

    /// <summary>
    /// For level L, each scalar takes item L - 1 of its paired list, so level 1 reads item 0. The
    /// argument arrays for the indexer are cached in TooltipUtils.indexerParams and reused per
    /// index.
    /// </summary>
    protected sealed override void UpgradeInternal(int level) {
        for (int i = 0; i < properties.Count; i++) {
            string name = properties[i].Key;
            
            if (!TooltipUtils.indexerParams.TryGetValue(level - 1, out object[] indexerInvokeParams)) {
                indexerInvokeParams = new object[] { level - 1 };
                TooltipUtils.indexerParams.Add(level - 1, indexerInvokeParams);
            }
            properties[i].Value.SetValue(model,
                indexers[name].Invoke(pluralProperties[name].GetValue(model),
                    indexerInvokeParams));
        }

        CList<M_Unit> units = model.team.units;

        // Disposed units lose their stored skill, units that already have a skill get the new
        // values, and the rest get a new skill.
        for (int i = 0; i < units.Count; i++) {
            M_Unit unit = units[i];
            if (unit.disposed) {
                model.skills.Remove(unit.ID);
            } else {
                if (model.skills.TryGetValue(unit.ID, out IM_Skill skill)) {
                    this.UpgradeSkill(unit, level);
                } else {
                    this.OnInserted(unit);
                }
            }
        }
    }
    
    private void UpgradeSkill(M_Unit unit, int level) {
        TSkillModel skill = (TSkillModel) model.skills[unit.ID];
            
        // New values are copied in first, then the skill is refreshed and committed so the change
        // is published.
        this.SetSkillParameters(skill);
        skill.Refresh(false);
        skill.Commit();
    }
    
    private void OnDeleted(M_Unit unit) {
        model.skills.Remove(unit.ID);
    }

    /// <summary>
    /// Skills from simple mutations are appended at the end. Others go before the first skill whose
    /// source mutation is simple or sits at the same or a later grid index. This keeps grid-sourced
    /// skills ordered by grid position and ahead of simple ones. Skills with no source are passed
    /// over.
    /// </summary>
    protected void AddSkillToUnit<TSkillBaseModel>(TSkillBaseModel skill, CList<TSkillBaseModel> list) where TSkillBaseModel : IM_Skill {
        if (model.simple) {
            list.Add(skill);
            return;
        }
        
        CList<M_Mutation> mutations = model.team.mutations.upgradableMutations;
        int index = mutations.IndexOf(this.model);
        int i = 0;
        for (; i < list.Count; i++) {
            if (list[i].sourceMutation != null) {
                if (list[i].sourceMutation.simple) {
                    list.Insert(i, skill);
                    return;
                }
                if (mutations.IndexOf(list[i].sourceMutation) >= index) {
                    list.Insert(i, skill);
                    return;
                }
            }
        }

        list.Insert(i, skill);
    }
}
