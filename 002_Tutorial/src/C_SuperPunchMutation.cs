/*
 * Active-skill mutation whose skill is an M_SuperPunchSkill; the base class does all creation and
 * committing.
 */
using Newtonsoft.Json.Linq;

public class C_SuperPunchMutation : C_ActiveSkillMutation<M_SuperPunchMutation, M_SuperPunchSkill>
{
	//------------------------------------------------------------------------------------------------------------

	public C_SuperPunchMutation(M_SuperPunchMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
	}
}
