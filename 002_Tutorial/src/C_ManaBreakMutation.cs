/*
 * Mutation for the mana break skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_ManaBreakMutation
	: C_PassiveSkillMutation<M_ManaBreakMutation, M_ManaBreakSkill>
{
	public C_ManaBreakMutation(
		M_ManaBreakMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
