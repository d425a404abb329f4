/// <summary>
/// Controller contract for a unit action: readiness checks for mana, cooldown and applicability,
/// target search, execution with channeling and casting, and hooks around fights and animation. The
/// generic form adds a covariant, typed Model.
/// </summary>
public interface IC_Action {
	bool adjustAnimationSpeed { get; }

	string[] animationNames { get; }

	string BTName { get; }

	int priority { get; }

	void AfterFight();

	void BeforeFight();

	void EndAttackAnimation();

	void SetAnimationParameters();

	bool IsEnoughMana();

	bool IsNotOnCooldown();

	bool IsStillApplicable();

	void OnAbort();

	void OnFinish();

	bool ReadyToAct();

	bool Search();

	void StartExecution();

	void Update();

	bool OnChanneling();

	bool SetTarget();

	void CommitCast();
}

public interface IC_Action<out TModel> : IC_Action where TModel : IM_Action {
	TModel Model { get; }
}
