/*
 * Mutation for the fury swipe skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_FurySwipeMutation
	: C_PassiveSkillMutation<M_FurySwipeMutation, M_FurySwipeSkill>
{
	public C_FurySwipeMutation(
		M_FurySwipeMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
