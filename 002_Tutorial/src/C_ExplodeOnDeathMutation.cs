/*
 * Passive mutation that grants M_ExplodeSkill, but only to units whose class value is in
 * Const.PlayerClassValues, on top of the base applicability check.
 */
using Newtonsoft.Json.Linq;

public class C_ExplodeOnDeathMutation : C_PassiveSkillMutation<M_ExplodeOnDeathMutation, M_ExplodeSkill>
{
	//------------------------------------------------------------------------------------------------------------

	public C_ExplodeOnDeathMutation(M_ExplodeOnDeathMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
	}

	protected override bool IsApplicable(M_Unit unit)
	{
		return base.IsApplicable(unit) && Const.PlayerClassValues.Contains(unit.classValue);
	}
}
