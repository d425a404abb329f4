/*
 * Mutation for the critical strike skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_CriticalStrikeMutation
	: C_PassiveSkillMutation<M_CriticalStrikeMutation, M_CriticalStrikeSkill>
{
	public C_CriticalStrikeMutation(
		M_CriticalStrikeMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
