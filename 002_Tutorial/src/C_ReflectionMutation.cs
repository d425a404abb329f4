/*
 * Mutation for the reflection skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_ReflectionMutation
	: C_PassiveSkillMutation<M_ReflectionMutation, M_ReflectionSkill>
{
	public C_ReflectionMutation(
		M_ReflectionMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
