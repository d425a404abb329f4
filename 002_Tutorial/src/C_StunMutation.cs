/*
 * Active-skill mutation whose skill is an M_StunSkill; the base class does all creation and
 * committing.
 */
using Newtonsoft.Json.Linq;

public class C_StunMutation : C_ActiveSkillMutation<M_StunMutation, M_StunSkill>
{
	//------------------------------------------------------------------------------------------------------------

	public C_StunMutation(M_StunMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
	}
}
