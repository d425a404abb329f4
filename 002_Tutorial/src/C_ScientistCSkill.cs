/*
 * Summoning class skill whose behaviour comes entirely from C_SummonCSkill; it adds only its
 * behaviour-tree name and a single summon clip.
 */
using Newtonsoft.Json.Linq;

public class C_ScientistCSkill : C_SummonCSkill<M_CSkill, M_ScientistCSGroup>
{
	//property

	public override string BTName => "NC-ScientistCSkill";

	public override string[] animationNames => _animationNames;

	//construct

	public C_ScientistCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_ScientistCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//private
	private static readonly string[] _animationNames =
	{
		"summon"
	};
}
