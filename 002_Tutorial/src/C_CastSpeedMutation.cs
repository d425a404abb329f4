/*
 * Mutation for the cast speed skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_CastSpeedMutation
	: C_PassiveSkillMutation<M_CastSpeedMutation, M_CastSpeedSkill>
{
	public C_CastSpeedMutation(
		M_CastSpeedMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
