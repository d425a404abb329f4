/*
 * Mutation for the splash-around skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_SplashAroundMutation
	: C_PassiveSkillMutation<M_SplashAroundMutation, M_SplashAroundSkill>
{
	public C_SplashAroundMutation(
		M_SplashAroundMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
