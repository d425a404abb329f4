/*
 * Mutation for the splash skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_SplashMutation
	: C_PassiveSkillMutation<M_SplashMutation, M_SplashSkill>
{
	public C_SplashMutation(
		M_SplashMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
