/*
 * Mutation for the rubber projectile skill; its constructor only forwards to the base class.
 */
using Newtonsoft.Json.Linq;

public class C_RubberProjectileMutation
	: C_PassiveSkillMutation<M_RubberProjectileMutation, M_RubberProjectileSkill>
{
	public C_RubberProjectileMutation(
		M_RubberProjectileMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
