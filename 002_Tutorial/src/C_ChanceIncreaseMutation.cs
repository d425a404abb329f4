using Newtonsoft.Json.Linq;

/// <summary>
/// Gives the team the chance increase passive skill; the base class does the work.
/// </summary>
public class C_ChanceIncreaseMutation
	: C_PassiveSkillMutation<M_ChanceIncreaseMutation, M_ChanceIncreaseSkill>
{
	public C_ChanceIncreaseMutation(
		M_ChanceIncreaseMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
	}
}
