/*
 * Mutation for the vampirism skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_VampirismMutation
	: C_PassiveSkillMutation<M_VampirismMutation, M_VampirismSkill>
{
	public C_VampirismMutation(
		M_VampirismMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
