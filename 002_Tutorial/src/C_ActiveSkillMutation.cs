/*
 * Turns an active-skill mutation into a real skill on a unit. CreateSkill builds a TSkillModel
 * that copies the mutation's name and subtype and points back to the mutation, then lets the
 * subclass fill its parameters and attaches a controller. It registers the skill both among the
 * unit's active skills and among its fight actions. Commit then republishes both lists.
 */
using Newtonsoft.Json.Linq;

public abstract class C_ActiveSkillMutation<TMutationModel, TSkillModel> : C_SkillMutation<TMutationModel, TSkillModel>
	where TMutationModel : M_ActiveSkillMutation
	where TSkillModel : M_ActiveSkill, new()
{
	//------------------------------------------------------------------------------------------------------------

	public C_ActiveSkillMutation(TMutationModel _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
	}

	//------------------------------------------------------------------------------------------------------------

	protected override void CreateSkill(M_Unit unit)
	{
		TSkillModel skill = new TSkillModel
		{
			name = model.name,
			subType = model.subType,
			sourceMutation = model
		};

		SetSkillParameters(skill);
		CreateSkillController(unit, skill);

		// The skill lands in two lists, unit.activeSkills and the fight controller's actions,
		// which is why Commit dirties and commits both _actions and _activeSkills.
		AddSkillToUnit(skill, unit.activeSkills);

		unit.fightController.AddAction(skill);
	}

	protected sealed override void Commit(M_Unit unit)
	{
		// принудительно уведомляем о том, что нужно обновить активные умения на сцене
		unit.SetDirty(M_Unit._actions);
		unit.Commit(M_Unit._actions);
		
		unit.SetDirty(M_Unit._activeSkills);
		unit.Commit(M_Unit._activeSkills);
	}
}
