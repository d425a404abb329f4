/*
 * Tank class skill that plays cast and recovery clips. Readiness needs an active group and the
 * approval of the group controller fetched in Init, and Interact lets that controller cast for
 * this unit.
 */
using Newtonsoft.Json.Linq;

public class C_TankCSkill : C_ClassSkill<M_CSkill, M_TankCSGroup>
{
	//property

	public override string BTName => "NC-TankCSkill";

	public override string[] animationNames => _animationNames;


	//private
	private C_TankCSGroup skillController;

	//construct

	public C_TankCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_TankCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected override void Init()
	{
		base.Init();
		skillController = (C_TankCSGroup)csGroup.controller;
	}


	//public
	public override bool ReadyToAct()
	{
		return csGroup.active && skillController.ReadyToAct(unit);
	}

	protected override void Interact()
	{
		skillController.Cast(unit);
	}

	private static readonly string[] _animationNames =
	{
		"cast",
		"cast-recovery"
	};
}
