/*
 * Mage class skill coordinated by its group controller. ReadyToAct joins the unit to the group
 * cast, and OnChanneling polls the controller; when the group reports Finished, it restarts the
 * cast timer and commits the cast before handing over to the base.
 */
using Newtonsoft.Json.Linq;

public class C_MageCSkill : C_ClassSkill<M_CSkill, M_MageCSGroup>
{
	//property

	public override string BTName => "NC-MageCSkill";

	public override string[] animationNames => _animationNames;

	//private
	private C_MageCSGroup skillController;

	//construct

	public C_MageCSkill(M_CSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_MageCSkill(M_CSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	//interface

	protected override void Init()
	{
		base.Init();
		skillController = (C_MageCSGroup)csGroup.controller;
	}

	//public

	public override bool ReadyToAct()
	{
		// Short-circuits: TryJoin runs only when the fight isn't delayed and the group is active.
		return !C_Fight.delayed && csGroup.active && skillController.TryJoin(unit);
	}

	public override bool OnChanneling()
	{
		var res = skillController.HasFinished(unit);
		if (res == M_MageCSGroup.CastResult.None)
		{
			return false;
		}

		if (res == M_MageCSGroup.CastResult.Finished)
		{
			_model.castStartTime = C_Fight.time;
			MaybeCommitCast(CommitPoint.Irrelevant);
		}

		// delagate the rest to the base:
		return base.OnChanneling();
	}

	private static readonly string[] _animationNames =
	{
		/*0*/ "cast",
		/*1*/ "cast-channel",
		/*2*/ "cast-recovery"
	};
}
