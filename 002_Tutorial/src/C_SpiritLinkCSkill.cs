/*
 * Class skill that defers readiness and the cast to its group controller, fetched in Init. It is
 * ready only while the group is active and the controller agrees, and Interact asks the controller
 * to cast for this unit.
 */
using Newtonsoft.Json.Linq;

public class C_SpiritLinkCSkill : C_ClassSkill<M_CSkill, M_SpiritLinkCSGroup>
{
	//property

	public override string BTName => "NC-TankCSkill";

	public override string[] animationNames => _animationNames;


	//private
	private C_SpiritLinkCSGroup skillController;

	//construct

	public C_SpiritLinkCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_SpiritLinkCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected override void Init()
	{
		base.Init();
		skillController = (C_SpiritLinkCSGroup)csGroup.controller;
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
		"attack",
		"recovery"
	};
}
