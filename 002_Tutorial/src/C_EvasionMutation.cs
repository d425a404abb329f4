/*
 * Mutation for the evasion skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_EvasionMutation
	: C_PassiveSkillMutation<M_EvasionMutation, M_EvasionSkill>
{
	public C_EvasionMutation(
		M_EvasionMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
