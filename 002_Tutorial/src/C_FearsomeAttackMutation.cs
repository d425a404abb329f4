/*
 * Mutation for the fearsome attack skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_FearsomeAttackMutation
	: C_PassiveSkillMutation<M_FearsomeAttackMutation, M_FearsomeAttackSkill>
{
	public C_FearsomeAttackMutation(
		M_FearsomeAttackMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
