/*
 * Active-skill mutation whose skill is an M_PanicSkill; the base class does all creation and
 * committing.
 */
using Newtonsoft.Json.Linq;

public class C_PanicMutation : C_ActiveSkillMutation<M_PanicMutation, M_PanicSkill>
{
	//------------------------------------------------------------------------------------------------------------

	public C_PanicMutation(M_PanicMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
	}
}
