/*
 * Base for class skills whose summon is run by a summoning group controller, fetched in Init.
 * Progress, targeting, readiness, start, summon, channel and channel-end checks all delegate to
 * that controller for this unit.
 */
using Newtonsoft.Json.Linq;

public abstract class C_SummonCSkill<TModel, TGroupModel> : C_ClassSkill<TModel, TGroupModel>
	where TModel : M_CSkill
	where TGroupModel : M_SummonCSGroup
{
	protected IC_SummoningCSGroup skillController;

	protected override CommitPoint CastCommitPoint => CommitPoint.None;

	public C_SummonCSkill(TModel model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_SummonCSkill(TModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected override void Init()
	{
		base.Init();
		skillController = (IC_SummoningCSGroup)csGroup.controller;
	}

	public override bool InProgress()
	{
		return skillController.InProgress(unit);
	}

	public override bool SetTarget()
	{
		// The controller picks a target only when the unit has none; the method reports success
		// either way.
		if (!unit.target.HasValue)
			skillController.SetTarget(unit);

		return true;
	}

	public override bool ReadyToAct()
	{
		return csGroup.active && skillController.ReadyToAct(unit);
	}

	public override void StartExecution()
	{
		base.StartExecution();
		skillController.Start(unit);
	}

	protected override void Interact()
	{
		skillController.Summon(unit);
	}

	public override void Channel()
	{
		base.Channel();
		skillController.Channel(unit);
	}

	public override bool OnChanneling()
	{
		// Channeling ends once the controller says the unit is no longer channeling.
		return !skillController.IsStillChanneling(unit);
	}
}
