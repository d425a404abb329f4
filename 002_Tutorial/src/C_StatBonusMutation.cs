/*
 * Keeps a stat bonus status on each applicable unit of its team. On fresh creation, the
 * constructor fills in subType and icon and applies the status to the current units. In every case
 * it subscribes to units being inserted and removed. OnInserted reuses or creates a status and
 * activates it when the bonus is non-zero, and OnRemoved disposes it. UpgradeInternal reads the
 * bonus for the new level and re-applies it to every unit holding the status.
 */
using Newtonsoft.Json.Linq;

public class C_StatBonusMutation
	: C_Mutation<M_StatBonusMutation>
{
	public C_StatBonusMutation(
		M_StatBonusMutation _model,
		bool fromSave,
		JObject parameters
	)
		: base(_model, fromSave, parameters)
	{
		// When loading from a save, only the subscriptions below are made.
		if (fromSave == false)
		{
			if (model.subType == null)
				model.tooltip.parameters["subType"] =
					model.subType = EnumUtils.ToString(model.stat);

			if (model.icon == null)
				model.icon = GetIconName();

			// The generic icon name is replaced by one derived from the bonus and the stat.
			if (model.icon == "statbonus")
				model.icon = Utils.GetStatBonusIconName(
					model.bonus, model.stat
				);

			var units = model.team.units;

			for (var i = 0; i < units.Count; i++)
				OnInserted(units[i]);
		}


		model.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(OnInserted);
		model.team.Get(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToDeleted(OnRemoved);
	}


	M_StatBonusStatus ConstructStatus(IC_Status<M_StatBonusStatus> statusController, M_Unit unit)
	{
		var status = statusController.CreateStatus(
			statusOwner: unit,
			scope: StatusScope.Permanent,
			priority: StatusPriority.Mutation,
			referenceModel: model,
			source: "Mutation",
			commit: true
		);
		
		status.Setup(model.bonus, model.percentage);
		return status;
	}


	void OnInserted(M_Unit unit)
	{
		if (!IsApplicable(unit))
			return;

		var statusController = model.stat.GetStatusController();

		var status = statusController.GetStatus(unit, model)
			?? ConstructStatus(statusController, unit);
		
		// With a zero bonus, the status is created but not activated.
		if (model.bonus != 0)
			statusController.Activate(status, -1);
	}


	void OnRemoved(M_Unit unit)
	{
		if (!IsApplicable(unit))
			return;

		if (unit.HasStatus<M_StatBonusStatus>(model, out var status))
			status.CallController(
				(_c, _m) => {
					_c.Dispose(_m);
				}
			);
	}


	protected override void UpgradeInternal(int level)
	{
		// Levels are 1-based, so level 1 reads bonuses[0].
		model.bonus = model.bonuses[level - 1];


		for (var i = 0; i < model.team.unitCount; i++)
		{
			if (model.team.units[i].HasStatus(model, out M_StatBonusStatus status))
			{
				var controller = M_Status.LookForController(status.GetType());

				// The status is deactivated before Setup and activated again afterwards, so the
				// new bonus replaces the old one.
				controller.Deactivate(status);

				status.Setup(model.bonus);

				if (model.bonus != 0)
					controller.Activate(status, -1);
			}
		}

		model.team.Commit(M_Team._units);
	}
}
