/*
 * Mutation bound to the general passive skill model; its constructor only forwards to the base
 * class.
 */
using Newtonsoft.Json.Linq;

public class C_RailProjectileMutation
	: C_PassiveSkillMutation<M_RailProjectileMutation, M_PassiveSkill>
{
	public C_RailProjectileMutation(
		M_RailProjectileMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
