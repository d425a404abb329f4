/*
 * Routes status models to their controllers. GetStatusController maps a Stat to its bonus
 * controller and falls back to the generic stat-bonus controller for any other stat.
 * CallController finds the controller by the model's modelType and casts it, so the controller
 * must implement the interface for that model type or the cast throws InvalidCastException.
 */
using System;

public static class StatusExtensions
{
	public static IC_Status<M_StatBonusStatus> GetStatusController(this Stat stat) => stat switch
	{
		Stat.Armor => M_Status.LookForController<M_ArmorBonusStatus>(),
		Stat.AttackSpeed => M_Status.LookForController<M_ASBonusStatus>(),
		Stat.Damage => M_Status.LookForController<M_DamageBonusStatus>(),
		Stat.Health => M_Status.LookForController<M_HealthBonusStatus>(),
		Stat.Mana => M_Status.LookForController<M_ManaBonusStatus>(),
		Stat.Resistance => M_Status.LookForController<M_ResistanceBonusStatus>(),
		Stat.Speed => M_Status.LookForController<M_SpeedBonusStatus>(),
		_ => M_Status.LookForController<M_StatBonusStatus>()
	};

	public static void CallController<TStatusModel>(this TStatusModel status, Action<IC_Status<TStatusModel>, TStatusModel> action) where TStatusModel : M_Status
	{
		IC_Status<TStatusModel> controller = (IC_Status<TStatusModel>)M_Status.LookForController(status.modelType);

		action(controller, status);
	}

	/// <summary>
	/// Same lookup as above; the extra argument is handed to the action alongside the controller
	/// and model.
	/// </summary>
	public static void CallController<TStatusModel, TArg>(this TStatusModel status, Action<IC_Status<TStatusModel>, TStatusModel, TArg> action, TArg arg) where TStatusModel : M_Status
	{
		IC_Status<TStatusModel> controller = (IC_Status<TStatusModel>)M_Status.LookForController(status.modelType);

		action(controller, status, arg);
	}
}
