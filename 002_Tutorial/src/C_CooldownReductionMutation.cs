/*
 * Mutation for the cooldown reduction skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_CooldownReductionMutation
	: C_PassiveSkillMutation<M_CooldownReductionMutation, M_CooldownReductionSkill>
{
	public C_CooldownReductionMutation(
		M_CooldownReductionMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
