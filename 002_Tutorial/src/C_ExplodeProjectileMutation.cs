/*
 * Mutation for the explode skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_ExplodeProjectileMutation
	: C_PassiveSkillMutation<M_ExplodeProjectileMutation, M_ExplodeSkill>
{
	public C_ExplodeProjectileMutation(
		M_ExplodeProjectileMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
